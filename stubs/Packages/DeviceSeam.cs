// Stand-in seam: the one place where the package stand-ins show something on the device stand-in's
// screen (stubs/Device) or wait for its user. Nothing here belongs to a real package.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// A dialog that waits for the device's user: a confirm, a prompt, a fingerprint request or the
    /// camera. Answer(null) stands for cancel.
    /// </summary>
    public class Question
    {
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public string Value { get; internal set; }
        public string[] Buttons { get; internal set; }
        internal TaskCompletionSource<string> Done = new TaskCompletionSource<string>();

        public void Answer(string answer)
        {
            DeviceSeam.Questions.Remove(this);
            Done.TrySetResult(answer);
        }
    }

    public static class DeviceSeam
    {
        /// <summary>Things shown once on the next screen: toasts, opened URLs, mails, sounds...</summary>
        public static List<string> Notices { get; } = new List<string>();

        /// <summary>Open dialogs, oldest first.</summary>
        public static List<Question> Questions { get; } = new List<Question>();

        /// <summary>The loading overlay, null when hidden.</summary>
        public static string Loading { get; internal set; }

        public static void Show(string notice)
        {
            Notices.Add(notice);
        }

        public static Task<string> Ask(string kind, string text, string value, params string[] buttons)
        {
            var question = new Question { Kind = kind, Text = text, Value = value, Buttons = buttons };
            Questions.Add(question);
            return question.Done.Task;
        }
    }
}
