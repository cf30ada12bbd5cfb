using static LicContactSupport.SubmissionObject;
using System.Collections.Generic;

namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// Represents the tags (if any) to be displayed with the email subject headers.
    /// </summary>
    public class ContactSupportTags
    {
        #region Properties
        /// <summary>
        /// Tags which support staff will recognize for filtering user submissions.
        /// </summary>
        /// <value>The common tags.</value>
        public static List<CommonTags> CommonTags { get; set; }

        /// <summary>
        /// Tags which aren't recognized by default. Custom tags.
        /// </summary>
        /// <value>The non common tags.</value>
        public static List<string> NonCommonTags { get; set; }

        /// <summary>
        /// Name of the app. This value will be appended to the tag.
        /// </summary>
        /// <value>The name of the product.</value>
        public static string ProductNameTag { get; set; }
        #endregion
    }
}
