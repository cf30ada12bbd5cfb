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

        public int BetweenByteDelayMilliseconds { get; set; }

        public int? AllowedIdentificationAttemptsOverride { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Devices are equal when address and HID flag match. GetHashCode still uses object
        /// identity, so equal devices can hash differently in dictionaries and hash sets.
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
            return base.GetHashCode();
        }
    }
}
