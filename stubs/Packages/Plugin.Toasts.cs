// Stand-in for the Toasts.Forms.Plugin package (namespace Plugin.Toasts): a toast shows on the
// device stand-in's screen. Only the members the app calls.
using System;
using System.Threading.Tasks;
using StandIns;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }

    public class ToastNotificatorImplementation : IToastNotificator
    {
        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            DeviceSeam.Show($"toast {type} ({duration.TotalSeconds:0}s): {title}: {description}");
            return Task.FromResult(true);
        }
    }
}
