/*
 * Describes a Bluetooth device: its address, name, pairing and HID flag are fixed at construction,
 * while two connection settings stay writable so DeviceBaseViewModel.ConnectDevice can set them
 * before passing the device to the communication manager.
 */
namespace ElroRia
{
    public class MobileBluetoothDevice
    {
        public MobileBluetoothDevice(string address, string name, bool isPaired, bool isHidConnection = false)
        {
            Address = address;
            Name = name;
            IsPaired = isPaired;
            IsHidConnection = isHidConnection;
        }

        public string Address { get; }

        public string Name { get; }

        public bool IsPaired { get; }

        public bool IsHidConnection { get; }

        /// <summary>
        /// ConnectDevice sets this from the view model's BetweenByteDelayMilliseconds on each
        /// connect attempt.
        /// </summary>
        public int BetweenByteDelayMilliseconds { get; set; }

        /// <summary>
        /// ConnectDevice copies this from the view model, so it is null unless a subclass overrides
        /// it.
        /// </summary>
        public int? AllowedIdentificationAttemptsOverride { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Devices are equal when address and HID flag match; GetHashCode uses the same two values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MobileBluetoothDevice asDevice)
            {
                return asDevice.Address == Address && asDevice.IsHidConnection == IsHidConnection;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (Address, IsHidConnection).GetHashCode();
        }
    }
}
