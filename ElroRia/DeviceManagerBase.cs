/*
 * Routes events between the platform communication manager and the device view models. It
 * subscribes to status notification, message and negative acknowledgement events, and forwards
 * each one on the main thread to the view model whose key matches. Derived classes supply
 * SpecificDeviceManagers, which are searched for the device that owns a key. The instance
 * registers itself as AppSpecific.DeviceManager, which view models use, for example, to record the
 * most recent device.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElroRia
{
    public abstract class DeviceManagerBase
    {
        /// <summary>
        /// Callbacks are taken only if none are registered yet. In emulator mode,
        /// CommunicationManager stays null and no events are wired.
        /// </summary>
        protected DeviceManagerBase(ICallbackMethods callBackMethods = null, bool isEmulator = false)
        {
            try
            {
                if (AppSpecific.CallBackMethods == null)
                {
                    AppSpecific.CallBackMethods = callBackMethods;
                }

                if (!isEmulator)
                {
                    CommunicationManager = DependencyService.Get<IDevComMobileManager>();
                    CommunicationManager.StatusNotificationReceived += StatusNotificationReceived;
                    CommunicationManager.ReceiveMessage += MessageReceived;
                    CommunicationManager.NegativeAckByteReceivedPassthrough += NegativeAckByteReceived;
                }
                AppSpecific.DeviceManager = this;
            }
            catch (Exception ex)
            {
                // The != true test also rethrows when no callbacks exist to handle the exception.
                if (AppSpecific.CallBackMethods?.HandleException(ex) != true)
                {
                    throw;
                }
            }
        }

        public IDevComMobileManager CommunicationManager { get; }
        public DeviceBaseViewModel MostRecentDevice { get; set; }
        /// <summary>
        /// Both key lookup and shutdown iterate this list, so the derived class must fill it before
        /// either runs.
        /// </summary>
        protected List<SpecificDeviceManagerBaseViewModel> SpecificDeviceManagers { get; set; }

        /// <summary>
        /// Each specific manager handles the disconnect before the communication manager is
        /// stopped; Stop is skipped when CommunicationManager is null, as in emulator mode.
        /// </summary>
        public void DisconnectDevicesAndShutDownManager()
        {
            foreach (var manager in SpecificDeviceManagers)
            {
                manager.HandleDisconnect();
            }

            CommunicationManager?.Stop();
        }

        private void StatusNotificationReceived(object sender, StatusNotificationEventArgs e)
        {
            Console.WriteLine($"Device Manager status notification received from DeviceKey = {e.PassthroughNotification.DeviceKey}; ProductName={e.PassthroughNotification.ProductName}" +
                            $"; Message = {e.PassthroughNotification.StatusNotification}");
            // Notifications of kind ReceiveMessage are not forwarded to any view model.
            if (e.PassthroughNotification.StatusNotification == DevComPassthroughStatusNotification.StatusNotifications.ReceiveMessage)
            {
                return;
            }
            var deviceMessageFrom = GetDeviceForDeviceKey(e.PassthroughNotification.DeviceKey);
            if (deviceMessageFrom != null)
            {
                Console.WriteLine($"Device manager notification received from: {deviceMessageFrom.SerialString}");
                // Handlers run on the main thread because they update bound properties and show
                // messages.
                Device.BeginInvokeOnMainThread(() =>
                {
                    deviceMessageFrom.HandleStatusNotification(e);
                });
            }
            else
            {
                // A Disconnected notification from an unknown key is dropped so it cannot
                // disconnect the most recent device. Other notifications from unknown keys go to
                // MostRecentDevice, and are dropped while none is set.
                if (e.PassthroughNotification.StatusNotification == DevComPassthroughStatusNotification.StatusNotifications.Disconnected)
                {
                    Console.WriteLine($"Disconnect notification received from unknown device. Not being passed on!!! Most Recent device is: {MostRecentDevice?.SerialString}");
                    return;
                }

                Console.WriteLine($"Device manager notification received from unknown device. Being passed on to: {MostRecentDevice?.SerialString}");
                Device.BeginInvokeOnMainThread(() =>
                {
                    MostRecentDevice?.HandleStatusNotification(e);
                });
            }
        }

        /// <summary>
        /// Unlike status notifications, messages for an unknown key are dropped rather than passed
        /// to MostRecentDevice.
        /// </summary>
        private void MessageReceived(object sender, DevComPassthroughMessage e)
        {
            var foundDevice = GetDeviceForDeviceKey(e.DeviceKey);
            if (foundDevice != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foundDevice.HandleMessage(e);
                });
            }
        }

        private void NegativeAckByteReceived(object sender, int e)
        {
            var foundDevice = GetDeviceForDeviceKey(e);
            if (foundDevice != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foundDevice.HandleNegativeAckByte();
                });
            }
        }

        /// <summary>
        /// Asks every specific manager for the key. Returns null when none has it and throws if two
        /// do, so a key resolves to at most one device.
        /// </summary>
        private DeviceBaseViewModel GetDeviceForDeviceKey(int deviceKey)
        {
            DeviceBaseViewModel result = null;
            foreach (var manager in SpecificDeviceManagers)
            {
                var possibleDevice = manager.GetDeviceForKeyIfAvailable(deviceKey);
                if (possibleDevice != null)
                {
                    if (result == null)
                    {
                        result = possibleDevice;
                    }
                    else
                    {
                        throw new Exception("Duplicate device key found in DeviceManagerBase -> GetDeviceForDeviceKey");
                    }
                }
            }
            return result;
        }
    }
}
