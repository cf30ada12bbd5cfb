using ElneLin.Common;
using HHDApp.Database.Models;
using HHDApp.DranoNex;
using LorsaLio.Data;
using System;
using System.Linq;


namespace HHDApp.Database.Repositories
{
    /// <summary>
    /// Class for CRUD operations on PasswordSetting
    /// </summary>
    public class PasswordSettingRepository : DataRepositoryBase<PasswordSetting>
    {
        /// <summary>
        /// All password state lives in the single row with this id.
        /// </summary>
        private const int SettingRowId = 1;

        /// <summary>
        /// Enabling or disabling protection both store this password, encrypted with
        /// EncryptionPassword.
        /// </summary>
        private const string DefaultPassword = "password";

        // ENCRYPTION_PASSWORD is used to encrypt all app passwords
        private const string EncryptionPassword = "ENCRYPTION_KEY_PLACEHOLDER";

        private static PasswordSettingRepository instance;

        public static PasswordSettingRepository Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PasswordSettingRepository();
                }

                return instance;
            }
        }

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        public override void CreateTable()
        {
            base.CreateTable();
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // Only an empty table gets the default row: protection off and an empty
                    // EncryptedPassword.
                    if (DbConnection.Table<PasswordSetting>().Any() == false)
                    {
                        // insert a default PasswordSetting object when creating the table
                        var newSetting = new PasswordSetting()
                        {
                            Id = SettingRowId,
                            PasswordProtectionEnabled = false.IntForBool(),
                            EncryptedPassword = string.Empty,
                            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now),
                        };
                        DbConnection.Insert(newSetting);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catching this exception appropriately depends on the framework... ignore for iOS.
                if (ApplicationHelpersLocal.HandleException(ex, true) == false)
                {
                    // Rethrown only when the handler returns false; otherwise the table may be
                    // left without the default row.
                    throw;
                }
            }
        }

        /// <summary>
        /// Verifies that the password entered is correct.
        /// </summary>
        /// <param name="enteredPassword">Entered password</param>
        /// <returns>True if entered password is correct</returns>
        public bool IsPasswordCorrect(string enteredPassword)
        {
            PasswordSetting passwordSetting = RetrieveSetting();

            // Compares with the decrypted stored text using ordinal, case-sensitive string
            // equality.
            return enteredPassword == StringCipher.Decrypt(passwordSetting.EncryptedPassword, EncryptionPassword);
        }

        /// <summary>
        /// Enable password protection and resets the password to the default.'
        /// </summary>
        public void EnableAndResetPassword()
        {
            PasswordSetting passwordSetting = RetrieveSetting();

            // Enabling always replaces any existing password with the default.
            passwordSetting.PasswordProtectionEnabled = true.IntForBool();
            passwordSetting.EncryptedPassword = CreateDefaultEncryptedPassword();
            passwordSetting.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
            Save(passwordSetting);
        }

        /// <summary>
        /// Disables password protection if correct password was entered
        /// </summary>
        /// <param name="enteredPassword">Entered password</param>
        /// <returns>true if password was correct, false if incorrect</returns>
        public bool DisablePassword(string enteredPassword)
        {
            // IsPasswordCorrect reads the row again; the copy saved below is the one read here.
            PasswordSetting passwordSetting = RetrieveSetting();

            if (IsPasswordCorrect(enteredPassword))
            {
                passwordSetting.PasswordProtectionEnabled = false.IntForBool();
                // Disabling stores the encrypted default password instead of clearing it, so
                // RetrievePasswordIfDefault then returns the default.
                passwordSetting.EncryptedPassword = StringCipher.Encrypt(DefaultPassword, EncryptionPassword);
                passwordSetting.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
                Save(passwordSetting);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks to see if the entered password could be a reset password and 
        /// if so, it applies the reset password.
        /// </summary>
        /// <param name="enteredResetPassword">Entered password</param>
        /// <returns>true if a reset password was entered, false if not</returns>
        public bool PerformPasswordReset(string enteredResetPassword)
        {
            // Only an exact match of this fixed string enables protection and sets the default
            // password; any other text changes nothing.
            if (enteredResetPassword == "RESET_PASSWORD_PLACEHOLDER")
            {
                EnableAndResetPassword();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the password in PasswordSetting
        /// </summary>
        /// <param name="unencryptedPassword">Unencrypted password</param>
        public void UpdatePassword(string unencryptedPassword)
        {
            // Only the password changes; the enabled flag stays as stored.
            PasswordSetting passwordSetting = RetrieveSetting();

            string encryptedPassword = StringCipher.Encrypt(unencryptedPassword, EncryptionPassword);
            passwordSetting.EncryptedPassword = encryptedPassword;
            passwordSetting.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
            Save(passwordSetting);
        }

        /// <summary>
        /// Retrieves the Password Setting from the data source.
        /// </summary>
        /// <returns>The PasswordSetting to retrieve</returns>
        public PasswordSetting RetrieveSetting()
        {
            return GetById(SettingRowId);
        }

        /// <summary>
        /// Determines whether [is password protection enabled].
        /// </summary>
        /// <returns>
        ///  True if password protection enabled, false otherwise.
        /// </returns>
        public bool RetrievePasswordProtectionEnabled()
        {
            PasswordSetting passwordSetting = RetrieveSetting();
            return passwordSetting.PasswordProtectionEnabled.BoolForInt();
        }

        /// <summary>
        /// Returns the default password only when the stored password decrypts to it, and an empty
        /// string otherwise, so a changed password is never returned.
        /// </summary>
        public string RetrievePasswordIfDefault()
        {
            PasswordSetting passwordSetting = RetrieveSetting();
            var decrypted = StringCipher.Decrypt(passwordSetting.EncryptedPassword, EncryptionPassword);
            return decrypted == DefaultPassword ? DefaultPassword : string.Empty;
        }

        /// <summary>
        /// Determines the default encrypted password.
        /// </summary>
        /// <returns>
        /// Default encrypted password
        /// </returns>
        private string CreateDefaultEncryptedPassword()
        {
            return StringCipher.Encrypt(DefaultPassword, EncryptionPassword);
        }
    }
}
