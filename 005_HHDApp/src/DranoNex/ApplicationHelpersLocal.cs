using System;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using LicContactSupport.Common.ContactSupport.Models;
using LorsaLio;

namespace HHDApp.DranoNex
{
    public class ApplicationHelpersLocal
    {
        /// <summary>
        /// By default the app crashes on an unhandled exception; the return value tells the caller
        /// whether to rethrow.
        /// </summary>
        public static bool HandleException(Exception ex, bool shouldCrashApp = true)
        {
            var applicationMessage = DeviceManager.Instance.CreateContactSupportApplicationMessage();
            return ApplicationHelpers.HandleException(ex, shouldCrashApp, applicationMessage);
        }
    }
}
