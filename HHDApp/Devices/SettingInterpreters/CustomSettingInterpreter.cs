/*
 * Translates custom setting records to and from the dynamometer's byte payloads. The two Handle
 * methods read name and detail replies into an HHDSettingOption, creating one when the ref
 * argument is null. The two Create methods build the outgoing name and detail payloads. Both
 * directions use the same flag bit order, tenths of a second for durations, two-byte forces sent
 * high byte first, and 0xFF padding for text. Writing reads HardwareForceUnits from
 * DeviceManager's shared dynamometer, so the force bytes depend on the last global setting
 * received.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace HHDApp.Devices.SettingInterpreters
{
	public class CustomSettingInterpreter
	{
		#region Interpreting Device Responses

		/// <summary>
		/// Updates the passed in HHdSettingOption with the information from the
		///  Custom Program Setting Name message
		/// </summary>
		/// <param name="settingOption">
		/// The HHDSetting that will be updated
		///  or null if a new instance should be created.
		/// </param>
		/// <param name="payload">The message payload</param>
		public static void HandleSettingNameReceived(ref HHDSettingOption settingOption, byte[] payload)
		{
			// Layout read here: byte 0 is the setting number, bytes 1 to 22 the name and bytes 24
			// to 31 the abbreviation. Byte 23 is skipped, and 0xFF filler is dropped from both
			// strings.
			byte customSettingNumber = payload[0];
			string settingName = ConvertBytesToString(payload.Skip(1).Take(22).ToList<byte>());
			string settingAbbreviation = ConvertBytesToString(payload.Skip(24).Take(8).ToList<byte>());

			// An existing option keeps its own SettingNumber; only a newly created one takes it
			// from the payload.
			if (settingOption == null)
			{
				settingOption = new HHDSettingOption();
				settingOption.SettingNumber = customSettingNumber;
			}

			settingOption.Name = settingName;
			settingOption.Abbreviation = settingAbbreviation;
		}

		/// <summary>
		/// Updates the passed in HHdSettingOption with the information from the
		///  Custom Program Setting message
		/// </summary>
		/// <param name="settingOption">
		/// The HHDSetting that will be updated
		///  or null if a new instance should be created.
		/// </param>
		/// <param name="payload">The message payload</param>
		public static void HandleSettingReceived(ref HHDSettingOption settingOption, byte[] payload)
		{
			// The three display bytes at indexes 9 to 11 are read only from payloads longer than
			// nine bytes. Otherwise the option's display fields keep their values.
			bool payloadHasDisplayOptions = payload.Length > 9;

			int currentSettingNumber = payload[0];
			// Byte 1 flags, bits 1 to 8: orientation, sound, arrow, stop force, the two unit bits
			// 5 and 6, bit 7, and start type at bit 8. This is the same order
			// CreatePayloadForSetting writes.
			bool buttonOrientation = InterpreterHelpers.GetBitFromByte(payload[1], 1);
			bool soundEnabled = InterpreterHelpers.GetBitFromByte(payload[1], 2);
			bool arrowFunction = InterpreterHelpers.GetBitFromByte(payload[1], 3);
			bool usesStopForce = InterpreterHelpers.GetBitFromByte(payload[1], 4);
			bool bit7 = InterpreterHelpers.GetBitFromByte(payload[1], 7);
			bool startTypeBit = InterpreterHelpers.GetBitFromByte(payload[1], 8);

			// Byte 2 flags: bit 2 is auto clear, bit 4 peak only, bit 6 the kilopascal flag and
			// bit 8 metronome. Bits 1 and 3 are read but not stored.
			bool bit9 = InterpreterHelpers.GetBitFromByte(payload[2], 1);
			bool autoClearEnabled = InterpreterHelpers.GetBitFromByte(payload[2], 2);
			bool bit11 = InterpreterHelpers.GetBitFromByte(payload[2], 3);
			bool peakOnlyEnabled = InterpreterHelpers.GetBitFromByte(payload[2], 4);
			bool usesKg = InterpreterHelpers.GetBitFromByte(payload[2], 6);
			bool usesMetronome = InterpreterHelpers.GetBitFromByte(payload[2], 8);

			bool bit5 = InterpreterHelpers.GetBitFromByte(payload[1], 5);
			bool bit6 = InterpreterHelpers.GetBitFromByte(payload[1], 6);
			var forceUnitsFromHardware = InterpreterHelpers.ConvertBitsToForceUnits(bit5, bit6);
			var forceUnitsForStoredData = forceUnitsFromHardware;
			// The kilopascal flag overrides the unit bits for converting the stored start and stop
			// forces.
			if (usesKg)
			{
				forceUnitsForStoredData = ForceUnitsEnum.Kilopascals;
			}

			// Durations are in tenths of a second: a byte of 55 gives 5.5 s.
			double testDurationSeconds = (double)payload[3] / 10;
			// Each force arrives as two bytes, high byte first, in the units chosen above, and is
			// converted to pounds for storage.
			int startForceInPoundsSigned = InterpreterHelpers.ConvertByteToInt(payload[4], payload[5]);
			int stopForceThresholdInPoundsSigned = InterpreterHelpers.ConvertByteToInt(payload[6], payload[7]);
			double startTimeDelaySeconds = (double)payload[8] / 10;
			byte? displayOne = null;
			byte? displayTwo = null;
			byte? displayThree = null;

			if (payloadHasDisplayOptions)
			{
				displayOne = payload[9];
				displayTwo = payload[10];
				displayThree = payload[11];
			}

			if (settingOption == null)
			{
				settingOption = new HHDSettingOption();
				settingOption.SettingNumber = currentSettingNumber;
			}

			var startTypeEnum = StartTypeEnum.NotSelected;

			// With bit 8 set the start is a time delay: the start force is cleared and auto clear
			// is forced off. Otherwise the start force is kept and the delay is cleared.
			if (startTypeBit)
			{
				startTypeEnum = StartTypeEnum.TimeDelay;
				settingOption.StartForcePounds = null;
				settingOption.StartTimeDelaySeconds = startTimeDelaySeconds;
				settingOption.AutoClear = DataHelpers.IntForBool(false);
			}
			else
			{
				startTypeEnum = StartTypeEnum.ForceThreshold;
				settingOption.StartForcePounds = ForceUnitsUtility.GetForceInPoundsForDatabase(
					startForceInPoundsSigned, 
					forceUnitsForStoredData);

				settingOption.StartTimeDelaySeconds = null;
				settingOption.AutoClear = DataHelpers.IntForBool(autoClearEnabled);
			}

			settingOption.StartType = StartTypeEnumHelper.GetDatabaseStringForStartType(startTypeEnum);

			settingOption.UsesStopForceThreshold = DataHelpers.IntForBool(usesStopForce);
			if (usesStopForce)
			{
				settingOption.StopForceThresholdPounds = ForceUnitsUtility.GetForceInPoundsForDatabase(
					stopForceThresholdInPoundsSigned,
					forceUnitsForStoredData);
			}
			else
			{
				settingOption.StopForceThresholdPounds = null;
			}

			settingOption.UsesMetronome = DataHelpers.IntForBool(usesMetronome);

			if (usesMetronome)
			{
				// Only the on/off state is carried, so an enabled metronome is stored at 60 bpm.
				settingOption.MetronomeCadenceBpm = 60;
			}
			else
			{
				settingOption.MetronomeCadenceBpm = null;
			}

			settingOption.UsesKilopascals = DataHelpers.IntForBool(usesKg);
			settingOption.TestDuration = testDurationSeconds;
			settingOption.ButtonOrientation = ButtonOrientationEnumHelper.GetDatabaseStringForBit(buttonOrientation);
			settingOption.SoundEnabled = DataHelpers.IntForBool(soundEnabled);
			settingOption.PeakOnly = DataHelpers.IntForBool(peakOnlyEnabled);
			settingOption.ArrowFunction = ArrowFunctionEnumHelper.GetDatabaseStringForBit(arrowFunction);

			if (payloadHasDisplayOptions)
			{
				settingOption.DisplayOne = DisplayOptionsEnumHelper.GetDatabaseStringForByte((byte)displayOne);
				settingOption.DisplayTwo = DisplayOptionsEnumHelper.GetDatabaseStringForByte((byte)displayTwo);
				settingOption.DisplayThree = DisplayOptionsEnumHelper.GetDatabaseStringForByte((byte)displayThree);
			}
		}
		#endregion

		#region Creating Messages For Device

		/// <summary>
		/// Builds 33 bytes: the setting number, the name cut or padded to 23 bytes, then the
		/// abbreviation cut or padded to 9 bytes.
		/// </summary>
		public static byte[] CreatePayloadForName(HHDSettingOption setting)
		{
			var payload = new List<byte>();

			payload.Add((byte)setting.SettingNumber);
			var settingName = ConvertStringToBytes(setting.Name, 23);
			var settingAbbreviation = ConvertStringToBytes(setting.Abbreviation, 9);

			var finalPayload = payload.Concat(settingName).Concat(settingAbbreviation).ToArray<byte>();

			return finalPayload;
		}

		/// <summary>
		/// Builds the 12-byte detail payload in the same layout that HandleSettingReceived reads.
		/// </summary>
		public static byte[] CreatePayloadForSetting(HHDSettingOption setting)
		{
			var payload = new byte[12];

			// Setting number
			payload[0] = (byte)setting.SettingNumber;

			var buttonOrientation = ButtonOrientationEnumHelper.GetBitForDatabaseString(setting.ButtonOrientation);
			var soundEnabled = DataHelpers.BoolForInt(setting.SoundEnabled);
			var arrowFunction = ArrowFunctionEnumHelper.GetBitForDatabaseString(setting.ArrowFunction);
			var usesStopForce = DataHelpers.BoolForInt(setting.UsesStopForceThreshold);
			var autoStopFieldsSettable = true;

			var startTypeEnum = StartTypeEnumHelper.GetStartTypeForDatabaseString(setting.StartType);
			var usesTimeDelay = startTypeEnum == StartTypeEnum.TimeDelay;
			var usesKg = DataHelpers.BoolForInt(setting.UsesKilopascals);

			// Forces are encoded in kilopascals when the kilopascal flag is on, otherwise in the
			// units last read from the hardware's global setting.
			var forceUnits = usesKg ? ForceUnitsEnum.Kilopascals : DeviceManager.Instance.HandHeldDynamometer.HardwareForceUnits;

			bool bit5 = false;
			bool bit6 = false;
			InterpreterHelpers.ConvertForceUnitsToBits(forceUnits, ref bit5, ref bit6);

			payload[1] = InterpreterHelpers.GetByteFromBits(new BitArray(new[] {
				buttonOrientation,
				soundEnabled, 
				arrowFunction, 
				usesStopForce, 
				bit5, 
				bit6, 
				autoStopFieldsSettable, 
				usesTimeDelay}));

			// Bits 1 and 3 of byte 2 are always sent set and bits 5 and 7 always cleared. Auto
			// clear can be set only for a force-threshold start.
			var useAutoClear = true;
			var autoClearEnabled = startTypeEnum == StartTypeEnum.ForceThreshold ? DataHelpers.BoolForInt(setting.AutoClear) : false;
			var bit11 = true;
			var peakOnly = DataHelpers.BoolForInt(setting.PeakOnly);
			var usesMetronome = DataHelpers.BoolForInt(setting.UsesMetronome);

			payload[2] = InterpreterHelpers.GetByteFromBits(new BitArray(new[] {
				useAutoClear,
				autoClearEnabled,
				bit11,
				peakOnly,
				false,
				usesKg,
				false,
				usesMetronome}));

			var testDuration = 0.0;
			if (setting.TestDuration != null)
			{
				testDuration = (double)setting.TestDuration;
			}

			// Capped at 10 s so the byte holds at most 100; 7.5 s is sent as 75, and a null
			// duration as 0.
			if (testDuration > 10)
			{
				testDuration = 10;
			}

			payload[3] = (byte)(testDuration * 10);
			var startForceBytes = GetBytesForForceInPounds(setting.StartForcePounds, forceUnits);
			payload[4] = startForceBytes[0];
			payload[5] = startForceBytes[1];

			var stopForceBytes = GetBytesForForceInPounds(setting.StopForceThresholdPounds, forceUnits);
			payload[6] = stopForceBytes[0];
			payload[7] = stopForceBytes[1];

			var startTimeDelay = 0.0;
			if (setting.StartTimeDelaySeconds != null)
			{
				startTimeDelay = (double)setting.StartTimeDelaySeconds;
			}

			// Capped at 25.5 s, so 25.5 * 10 = 255 still fits in one byte.
			if (startTimeDelay > 25.5)
			{
				startTimeDelay = 25.5;
			}

			payload[8] = (byte)(startTimeDelay * 10);
			payload[9] = DisplayOptionsEnumHelper.GetByteForDatabaseString(setting.DisplayOne);
			payload[10] = DisplayOptionsEnumHelper.GetByteForDatabaseString(setting.DisplayTwo);
			payload[11] = DisplayOptionsEnumHelper.GetByteForDatabaseString(setting.DisplayThree);

			return payload;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// 0xFF bytes are removed wherever they appear, and the remaining bytes are decoded as
		/// ASCII.
		/// </summary>
		private static string ConvertBytesToString(List<byte> bytesToConvert)
		{
			var bytesToUse = new List<byte>();
			foreach(var currByte in bytesToConvert)
			{
				// 0xFF is used to fill up the unused characters in the string.
				if (currByte != 0xFF)
				{
					bytesToUse.Add(currByte);
				}
			}

			return System.Text.Encoding.ASCII.GetString(bytesToUse.ToArray());
		}

		/// <summary>
		/// Cuts the string to maxLength characters and pads with 0xFF: "AB" with 5 gives 0x41 0x42
		/// 0xFF 0xFF 0xFF. ASCII encoding turns non-ASCII characters into '?'.
		/// </summary>
		private static List<byte> ConvertStringToBytes(string stringToConvert, int maxLength)
		{
			if (stringToConvert.Length > maxLength)
			{
				stringToConvert = stringToConvert.Substring(0, maxLength);
			}

			var bytes = System.Text.Encoding.ASCII.GetBytes(stringToConvert).ToList();

			for (int i = bytes.Count; i < maxLength; i++)
			{
				bytes.Add(0xFF);
			}

			return bytes;
		}

		/// <summary>
		/// Rounds the force in the target units to a whole number and returns it high byte first.
		/// 300 gives {0x01, 0x2C}, -5 gives {0xFF, 0xFB} in two's complement, and null gives {0,
		/// 0}.
		/// </summary>
		private static byte[] GetBytesForForceInPounds(double? forceInPounds, HHDApp.SelectionHelpers.ForceUnitsEnum forceUnits)
		{
			var roundedForce = HHDApp.SelectionHelpers.ForceUnitsUtility.GetRoundedForceInUnits(forceInPounds, forceUnits);

			int roundedInt = 0;
			if (roundedForce != null)
			{
				roundedInt = (int)Math.Round((double)roundedForce, 0);
			}

			byte lowByte = (byte)roundedInt;
			byte highByte = (byte)(roundedInt >> 8);

			return new byte[] { highByte, lowByte };
		}

		#endregion
	}
}
