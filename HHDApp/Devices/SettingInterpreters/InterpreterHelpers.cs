/*
 * Converts between single bytes, bit flags, 16-bit integers and force units.
 */
using System;
using System.Collections;
using HHDApp.SelectionHelpers;

namespace HHDApp.Devices.SettingInterpreters
{
    public class InterpreterHelpers
    {
        /// <summary>
        /// bitNumber counts from 1 at the least significant bit. For a byte of 0x05 and bitNumber
        /// 3, the mask is 1 &lt;&lt; 2 = 4, so the result is true.
        /// </summary>
        public static bool GetBitFromByte(byte myByte, int bitNumber)
        {
            return (myByte & (1 << (bitNumber - 1))) != 0;
        }

        /// <summary>
        /// Unlike GetBitFromByte, BitArray indexes from 0, and index 0 holds the least significant
        /// bit.
        /// </summary>
        public static BitArray GetAllBitsFromByte(byte myByte)
        {
            return new BitArray(new[] { myByte });
        }

        /// <summary>
        /// Reverses GetAllBitsFromByte and requires exactly eight bits.
        /// </summary>
        public static byte GetByteFromBits(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("Bits");
            }

            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Combines the two bytes with the upper byte first: upper 0x01 and lower 0x2C give 256 +
        /// 44 = 300.
        /// </summary>
        public static int ConvertByteToInt(byte upper, byte lower)
        {
            return (upper << 8) + lower;
        }

        /// <summary>
        /// All four bit combinations are covered, so NotSelected is never returned. Both bits clear
        /// gives kilopascals, only the first set gives newtons, only the second set gives pounds,
        /// and both set gives kilograms-force.
        /// </summary>
        public static ForceUnitsEnum ConvertBitsToForceUnits(bool firstBit, bool secondBit)
        {
            ForceUnitsEnum forceUnits = ForceUnitsEnum.NotSelected;

            if (!firstBit && !secondBit)
            {
                forceUnits = ForceUnitsEnum.Kilopascals;
            }
            else if (firstBit && !secondBit)
            {
                forceUnits = ForceUnitsEnum.Newtons;
            }
            else if (!firstBit && secondBit)
            {
                forceUnits = ForceUnitsEnum.Pounds;
            }
            else if (firstBit && secondBit)
            {
                forceUnits = ForceUnitsEnum.KilogramsForce;
            }

            return forceUnits;
        }

        /// <summary>
        /// Any value without a case, including Kilopascals, leaves both bits as the caller passed
        /// them. A caller that wants the kilopascal pattern must therefore start with both bits
        /// false.
        /// </summary>
        public static void ConvertForceUnitsToBits(ForceUnitsEnum forceUnits, ref bool firstBit, ref bool secondBit)
        {
            switch (forceUnits)
            {
                case ForceUnitsEnum.Newtons:
                    firstBit = true;
                    secondBit = false;
                    break;
                case ForceUnitsEnum.Pounds:
                    firstBit = false;
                    secondBit = true;
                    break;
                case ForceUnitsEnum.KilogramsForce:
                    firstBit = true;
                    secondBit = true;
                    break;
                default:
                    break;
            }
        }
    }
}
