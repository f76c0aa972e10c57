// Stand-in for the Acr.UserDialogs package: the loading overlay, prompts and confirms show on the device
// stand-in's screen, and prompts and confirms wait for its `answer` or `cancel`. Only the members the
// app calls.
using System.Threading.Tasks;
using StandIns;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public InputType InputType { get; set; }
        public string Text { get; set; }
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Value { get; set; }
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new DeviceDialogs();
    }

    internal class DeviceDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null)
        {
            DeviceSeam.Loading = title ?? "";
        }

        public void HideLoading()
        {
            DeviceSeam.Loading = null;
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var value = await DeviceSeam.Ask("prompt", config.Title, config.Text ?? "");
            return new PromptResult { Ok = value != null, Value = value ?? "" };
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            return await DeviceSeam.Ask("confirm", config.Message, null, config.OkText, config.CancelText) == config.OkText;
        }
    }
}
