// Stand-in for the Toasts.Forms.Plugin package (Plugin.Toasts, Toasts.Forms.Plugin.Abstractions): a
// toast shows on the device stand-in's screen. Only the members the app calls.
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

namespace Toasts.Forms.Plugin.Abstractions
{
    /// <summary>
    /// The older name of the same toast types.
    /// </summary>
    public static class ToastNotificationType
    {
        public const global::Plugin.Toasts.ToastNotificationType Info = global::Plugin.Toasts.ToastNotificationType.Info;
        public const global::Plugin.Toasts.ToastNotificationType Success = global::Plugin.Toasts.ToastNotificationType.Success;
        public const global::Plugin.Toasts.ToastNotificationType Warning = global::Plugin.Toasts.ToastNotificationType.Warning;
        public const global::Plugin.Toasts.ToastNotificationType Error = global::Plugin.Toasts.ToastNotificationType.Error;
    }
}
