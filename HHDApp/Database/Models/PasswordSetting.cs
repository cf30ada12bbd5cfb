using LorsaLio.Data;
using SQLite;


namespace HHDApp.Database.Models
{
    /// <summary>
    /// Password setting
    /// </summary>
    public class PasswordSetting : IDataModel
    {
        /// <summary>
        /// PasswordSetting Table Id
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Password protection enabled
        /// 0 = false, 1 = true
        /// </summary>
        public int PasswordProtectionEnabled { get; set; }

        /// <summary>
        /// Encrypted password
        /// </summary>
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Modified Time
        /// </summary>
        public int Modified { get; set; }
    }
}
