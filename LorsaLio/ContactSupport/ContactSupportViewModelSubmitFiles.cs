/*
 * Contact-support view model whose submission object comes from
 * SubmissionObject.GenerateHiddenFileSubmission; all other behaviour is inherited from
 * ContactSupportViewModelBase.
 */
using LicContactSupport;

namespace LorsaLio.ContactSupport
{
    public class ContactSupportViewModelSubmitFiles : ContactSupportViewModelBase
    {
        public ContactSupportViewModelSubmitFiles(string applicationMessage="") : base(applicationMessage)
        {
        }

        public override string MainText => "Put something useful here if relevant.";

        protected override void CreateSubmissionObject()
        {
            MySubmissionObject = SubmissionObject.GenerateHiddenFileSubmission();
        }
    }
}
