// Stand-in for the vendor's LicContactSupport client: its support server cannot be reached here.
// Submit writes the submission (kind, fields and tags as text) and copies its files into a folder
// of the outbox, which the LICCONTACTSUPPORT_OUTBOX environment variable names (default: under
// the machine's temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace LicContactSupport
{
    public class SubmissionObject
    {
        public enum CommonTags
        {
            ErrorReport,
            Question,
            MobileApp,
            Files
        }

        private readonly List<string> tags = new List<string>();
        private readonly List<string> files = new List<string>();

        private SubmissionObject(string kind) => Kind = kind;

        public string Kind { get; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationMessage { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerMessage { get; set; }

        public static string OutboxFolder =>
            Environment.GetEnvironmentVariable("LICCONTACTSUPPORT_OUTBOX")
            ?? Path.Combine(Path.GetTempPath(), "LicContactSupport", "outbox");

        public static SubmissionObject GenerateErrorReport() => new SubmissionObject("ErrorReport");

        public static SubmissionObject GenerateQuestion() => new SubmissionObject("Question");

        public static SubmissionObject GenerateHiddenFileSubmission() => new SubmissionObject("HiddenFileSubmission");

        public void AddTags(params CommonTags[] newTags)
        {
            foreach (var tag in newTags)
                tags.Add(tag.ToString());
        }

        public void AddTags(params string[] newTags) => tags.AddRange(newTags);

        public void ClearFiles() => files.Clear();

        public void AddFiles(params string[] paths) => files.AddRange(paths);

        public Task<ValidationResult> Submit()
        {
            return Task.Run(() =>
            {
                try
                {
                    var folder = Path.Combine(OutboxFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    Directory.CreateDirectory(folder);
                    foreach (var file in files)
                        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

                    var text = new StringBuilder()
                        .AppendLine("Kind: " + Kind)
                        .AppendLine("ApplicationName: " + ApplicationName)
                        .AppendLine("ApplicationVersion: " + ApplicationVersion)
                        .AppendLine("ApplicationMessage: " + ApplicationMessage)
                        .AppendLine("CustomerName: " + CustomerName)
                        .AppendLine("CustomerEmail: " + CustomerEmail)
                        .AppendLine("CustomerPhone: " + CustomerPhone)
                        .AppendLine("CustomerMessage: " + CustomerMessage)
                        .AppendLine("Tags: " + string.Join(", ", tags))
                        .AppendLine("Files: " + string.Join(", ", files.ConvertAll(Path.GetFileName)));
                    File.WriteAllText(Path.Combine(folder, "submission.txt"), text.ToString());
                    return new ValidationResult(ValidationResult.ValidationResults.Success, "Submitted");
                }
                catch (Exception e)
                {
                    return new ValidationResult(ValidationResult.ValidationResults.Failure, "Submission failed: " + e.Message);
                }
            });
        }
    }

    public class ValidationResult
    {
        public enum ValidationResults
        {
            Success,
            Failure
        }

        public ValidationResult(ValidationResults result, string message)
        {
            Result = result;
            Message = message;
        }

        public ValidationResults Result { get; }

        public string Message { get; }
    }
}
