/*
 * Reads the force units from bits 5 and 6 of the first byte of a global setting payload.
 */
namespace HHDApp.Devices.SettingInterpreters
{
	public class GlobalSettingInterpreter
	{
		public static HHDApp.SelectionHelpers.ForceUnitsEnum HandleSettingReceived(byte[] payload)
		{
			var bit5 = InterpreterHelpers.GetBitFromByte(payload[0], 5);
			var bit6 = InterpreterHelpers.GetBitFromByte(payload[0], 6);

			var forceUnits = InterpreterHelpers.ConvertBitsToForceUnits(bit5, bit6);
			return forceUnits;
		}
	}
}
