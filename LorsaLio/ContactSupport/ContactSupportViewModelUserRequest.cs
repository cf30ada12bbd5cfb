/*
 * Contact-support view model for user questions: its submission object comes from
 * SubmissionObject.GenerateQuestion, and its main text asks for contact details and comments.
 */
using LicContactSupport;

namespace LorsaLio.ContactSupport
{
    public class ContactSupportViewModelUserRequest : ContactSupportViewModelBase
    {
        public ContactSupportViewModelUserRequest(string applicationMessage = "") : base(applicationMessage)
        {
        }

        public override string MainText => "Please fill in your contact information and comments and press Submit.";

        protected override void CreateSubmissionObject()
        {
            MySubmissionObject = SubmissionObject.GenerateQuestion();
        }
    }
}
