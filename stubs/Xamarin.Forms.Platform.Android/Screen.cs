// Stand-in for Xamarin.Forms.Platform.Android, and not part of it: the stand-in screen as those who
// play the user (the tests) see it. It prints pages and popups (type, texts of labels, buttons and
// entries), prints each alert and action sheet and answers it from a queue that a caller fills
// (nothing queued: Cancel), and tells the page on top and the popups over it.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;
using Android.StandIn;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        private static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();
        private static readonly object Subscriber = new object();
        private static bool answering;

        /// <summary>
        /// Queues the buttons to press in the next dialogs, one per dialog with a choice. An alert
        /// gets true for its accept text and false for anything else; an action sheet gets the
        /// text. An alert with a single button needs no answer.
        /// </summary>
        public static void Answer(params string[] answers)
        {
            foreach (var answer in answers)
                Answers.Enqueue(answer);
        }

        /// <summary>The page on top of the main page's and the modal stack (popups not counted).</summary>
        public static Page CurrentPage => OnMainThread(TopPage);

        /// <summary>The open popups, the top one last.</summary>
        public static IReadOnlyList<PopupPage> Popups => OnMainThread(() => PopupNavigation.Instance.PopupStack.ToList());

        /// <summary>Prints what is on top (the top popup, else the current page) and returns it.</summary>
        public static string Print() => OnMainThread(() =>
        {
            var popups = PopupNavigation.Instance.PopupStack;
            return popups.Count > 0 ? Print(popups[popups.Count - 1], "[popup] ") : Print(TopPage(), "[page] ");
        });

        internal static Page TopPage()
        {
            var mainPage = Application.Current?.MainPage;
            var modals = mainPage?.Navigation.ModalStack;
            Page top = modals?.Count > 0 ? modals[modals.Count - 1] : mainPage;
            while (top is NavigationPage navigationPage)
                top = navigationPage.CurrentPage;
            return top;
        }

        internal static string Print(Page page, string prefix)
        {
            var text = new StringBuilder(prefix + page?.GetType().FullName);
            if (page != null)
                Describe(page, text);
            Phone.Print(text.ToString());
            return text.ToString();
        }

        private static void Describe(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string line = null;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text ?? label.FormattedText?.ToString()):
                    line = "label: " + (label.Text ?? label.FormattedText.ToString());
                    break;
                case Button button when !string.IsNullOrEmpty(button.Text):
                    line = "button: " + button.Text;
                    break;
                case Entry entry:
                    line = "entry: " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")"
                        : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text);
                    break;
                case Editor editor:
                    line = "entry: " + (string.IsNullOrEmpty(editor.Text) ? "(" + editor.Placeholder + ")" : editor.Text);
                    break;
            }
            if (line != null)
                text.Append("\n  ").Append(line);
            foreach (var child in element.LogicalChildren)
            {
                if (!(child is Page))
                    Describe(child, text);
            }
        }

        /// <summary>Starts answering alerts and action sheets (once).</summary>
        internal static void AnswerDialogs()
        {
            if (answering)
                return;
            answering = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) =>
            {
                string answer = alert.Accept != null && Answers.TryDequeue(out var queued) ? queued : alert.Cancel;
                var buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null);
                Phone.Print($"[alert] {alert.Title}: {alert.Message} [{string.Join(" / ", buttons)}] -> {answer}");
                alert.SetResult(alert.Accept != null && answer == alert.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                string answer = Answers.TryDequeue(out var queued) ? queued : sheet.Cancel;
                var buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Cancel)
                    .Where(b => b != null);
                Phone.Print($"[action sheet] {sheet.Title}: [{string.Join(" / ", buttons)}] -> {answer}");
                sheet.SetResult(answer);
            });
        }

        private static T OnMainThread<T>(System.Func<T> function) =>
            Looper.MainLooper.IsCurrentThread ? function() : Phone.Run(function);
    }
}
