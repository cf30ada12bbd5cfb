using HHDApp.Database.Models;
using HHDApp.DranoNex;
using LorsaLio.Data;
using System.Linq;
using System.Collections.Generic;
using System;


namespace HHDApp.Database.Repositories
{
    /// <summary>
    /// Class for CRUD operations on StoredDevice
    /// </summary>
    public class StoredDeviceRepository : DataRepositoryBase<StoredDevice>
    {
        private static StoredDeviceRepository instance;

        public static StoredDeviceRepository Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new StoredDeviceRepository();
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
        /// Update the most recent Stored Device Data with the given one.
        /// If no existing device record is found, a new one is created with th
        /// given parameters.
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="address">Device address</param>
        /// <param name="serialNumber">serial numer</param>
        /// <returns>the row id of the stored device, -99 if something went wrong.</returns>
        public int UpdateStoredDevice(string deviceType, string address, string serialNumber)
        {
            StoredDevice curDevice = null;
            lock (DataHelpers.DatabaseLock)
            {
                // Every row is read inside the lock and the transaction. When several rows match,
                // the last one in table order is used.
                DataHelpers.Connection.RunInTransaction(() =>
                {
                    // match on address and serial number
                    var results = DataHelpers.Connection.Table<StoredDevice>().ToList();
                    foreach (var device in results)
                    {
                        // The match ignores deviceType, so a matched row keeps its stored
                        // DeviceType even when a different type is passed.
                        if (device.DeviceAddress == address && device.DeviceSerialNumber == serialNumber)
                        {
                            curDevice = device;
                        }
                    }
                });
            }

            // no matching device found - create a default one
            if (curDevice == null)
            {
                curDevice = new StoredDevice
                {
                    DeviceType = deviceType,
                    DeviceAddress = address,
                    DeviceSerialNumber = serialNumber
                };
            }

            if (curDevice != null)
            {
                // The stamp changes on every call, and RetrieveMostRecentDevice orders by it. It
                // has one-second resolution, so calls in the same second tie.
                curDevice.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
                return Save(curDevice);
            }
            return -99;
        }

        public StoredDevice RetrieveMostRecentDevice(string deviceType)
        {
            try
            {
                List<StoredDevice> storedDevices = null;
                lock (DataHelpers.DatabaseLock)
                {
                    DataHelpers.Connection.RunInTransaction(() =>
                    {
                        // Newest first by Modified; rows with the same second come back in
                        // whatever order the query gives.
                        storedDevices = DataHelpers.Connection.Table<StoredDevice>().Where(item => item.DeviceType == deviceType).OrderByDescending(item => item.Modified).ToList();
                    });
                }

                if (storedDevices != null && storedDevices.Any())
                {
                    // Returns null when no device of this type is stored, or when a handled
                    // exception occurs.
                    return storedDevices[0];
                }
            }
            catch (Exception ex)
            {
                // Reported as the other repositories report theirs; the caller then gets null.
                if (ApplicationHelpersLocal.HandleException(ex, true) == false)
                {
                    throw;
                }
            }

            return null;
        }
    }
}
