// Stand-in for the Xam.Plugins.Messaging package (not served here): the e-mail composer. SendEmail
// hands the mail to the stand-in OS: it prints recipient, subject and attachment names and copies
// the mail (mail.txt) with its attachments into a folder of "outbox" under the app's external
// files dir.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new Messaging();
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }

        void SendEmail(IEmailMessage email);
    }

    public interface IEmailMessage
    {
        List<string> To { get; }
        string Subject { get; }
        string Message { get; }
        List<string> Attachments { get; }
    }

    internal class Messaging : IMessaging, IEmailTask
    {
        public IEmailTask EmailMessenger => this;

        public bool CanSendEmail => true;

        public void SendEmail(IEmailMessage email)
        {
            var to = email.To.Count == 0 ? "(no recipient)" : string.Join(", ", email.To);
            var attachments = email.Attachments.Select(Path.GetFileName).ToList();
            Android.StandIn.Phone.Print($"[email] to {to}: \"{email.Subject}\", attachments: {string.Join(", ", attachments)}");

            var outbox = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).Path, "outbox");
            var folder = Path.Combine(outbox, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            foreach (var attachment in email.Attachments)
                File.Copy(attachment, Path.Combine(folder, Path.GetFileName(attachment)));
            var text = new StringBuilder()
                .AppendLine("To: " + string.Join(", ", email.To))
                .AppendLine("Subject: " + email.Subject)
                .AppendLine("Attachments: " + string.Join(", ", attachments))
                .AppendLine()
                .AppendLine(email.Message);
            File.WriteAllText(Path.Combine(folder, "mail.txt"), text.ToString());
        }
    }
}
