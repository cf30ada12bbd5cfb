using System.IO;
using System.Linq;
using Android.StandIn;
using Xamarin.Forms;

namespace HHDApp.Tests
{
    /// <summary>What a user does for passwords, exports, support and navigation, and where its results land.</summary>
    public static partial class Ui
    {
        /// <summary>Swipes a finger across the top page by dx, dy (its pan gesture).</summary>
        public static void Swipe(double dx, double dy) => Phone.Run(() =>
        {
            var view = Visible().OfType<View>().First(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
            var pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            pan.SendPanStarted(view, 1);
            pan.SendPan(view, dx, dy, 1);
            pan.SendPanCompleted(view, 1);
        });

        /// <summary>The folder of the newest mail in the phone's outbox (mail.txt and the attachments).</summary>
        public static string LastMail()
        {
            WaitForLog("[email]");
            var outbox = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).Path, "outbox");
            return Directory.GetDirectories(outbox).OrderBy(d => d).Last();
        }

        /// <summary>The folder of the support submission whose text holds text, once it is there.</summary>
        public static string Submission(string text)
        {
            string found = null;
            WaitFor(() => (found = Submissions(text)) != null, "a support submission with \"" + text + "\"");
            return found;
        }

        public static string Submissions(string text)
        {
            var outbox = LicContactSupport.SubmissionObject.OutboxFolder;
            return Directory.Exists(outbox) ? Directory.GetDirectories(outbox)
                .FirstOrDefault(d => File.Exists(Path.Combine(d, "submission.txt")) && File.ReadAllText(Path.Combine(d, "submission.txt")).Contains(text)) : null;
        }
    }
}
