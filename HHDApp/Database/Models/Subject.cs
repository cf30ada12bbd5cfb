using LorsaLio.Controls;
using LorsaLio.Data;
using SQLite;
using System;

namespace HHDApp.Database.Models
{
    /// <summary>
    /// Subject is a person being tested
    /// </summary>
    public class Subject : IDataModel
    {
        /// <summary>
        /// Gets or sets the Subject Id. 
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Forename of subject
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Surname of subject
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the Subject Info. 
        /// </summary>
        public string MoreInfo { get; set; }

        /// <summary>
        /// Gets or sets the modified time.
        /// </summary>
        public int Modified { get; set; }

        /// <summary>
        /// Gets the name for ListView.
        /// </summary>
        [Ignore]
        public string NameForListView
        {
            // Same text as ToString, exposed as a property for binding; [Ignore] keeps it out of
            // the table.
            get { return this.ToString(); }
        }

        /// <summary>
        /// Create the display name for a subject
        /// </summary>
        /// <param name="lastName">Last name</param>
        /// <param name="firstName">First name</param>
        /// <param name="moreInfo">More info</param>
        /// <returns>display name for the subject</returns>
        public static string CreateDisplayName(string lastName, string firstName, string moreInfo)
        {
            // Null and empty parts are skipped. ("Doe", "John", "11/11/2011") gives "Doe, John
            // [11/11/2011]", ("", "John", null) gives "John", and three empty parts give an empty
            // string.
            var result = string.Empty;
            if (!string.IsNullOrEmpty(lastName))
            {
                result = result + lastName;
            }

            if (!string.IsNullOrEmpty(firstName))
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result = result + ", ";
                }

                result = result + firstName;
            }

            if (!string.IsNullOrEmpty(moreInfo))
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result = result + " [" + moreInfo + "]";
                }
                else
                {
                    // When no name comes before it, more info appears on its own without brackets.
                    result = moreInfo;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance in a format like:
        ///     Doe, John [11/11/2011]
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance
        /// </returns>
        public override string ToString()
        {
            return CreateDisplayName(LastName, FirstName, MoreInfo);
        }
    }
}
