// Stand-in for the Xam.Plugins.Messaging package (not served here): builds the mail that
// CrossMessaging's e-mail task sends.
using System.Collections.Generic;

namespace Plugin.Messaging
{
    public class EmailMessageBuilder
    {
        private readonly EmailMessage message = new EmailMessage();

        public EmailMessageBuilder Subject(string subject)
        {
            message.Subject = subject;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            message.Message = body;
            return this;
        }

        /// <summary>The file at filePath goes with the mail; the content type is not kept.</summary>
        public EmailMessageBuilder WithAttachment(string filePath, string contentType)
        {
            message.Attachments.Add(filePath);
            return this;
        }

        public IEmailMessage Build() => message;

        private class EmailMessage : IEmailMessage
        {
            public List<string> To { get; } = new List<string>();
            public string Subject { get; set; }
            public string Message { get; set; }
            public List<string> Attachments { get; } = new List<string>();
        }
    }
}
