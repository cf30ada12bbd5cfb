/*
 * Extension that gets a contact-support message from the device manager and passes it, with the
 * exception and crash flag, to ApplicationHelpers.HandleException, returning that call's result.
 */
using System;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using LorsaLio;

namespace HHDApp.DranoNex
{
    public static class ApplicationHelpersLocal
    {
        public static bool HandleException(this Exception ex, bool shouldCrashApp = true)
        {
            var applicationMessage = DeviceManager.Instance.CreateContactSupportApplicationMessage();
            return ApplicationHelpers.HandleException(ex, shouldCrashApp, applicationMessage);
        }
    }
}
