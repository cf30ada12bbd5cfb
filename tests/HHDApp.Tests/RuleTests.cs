/*
 * Tests pure conversion rules without the app fixture: Unix timestamps, force units and their
 * rounding, and the units read from a global-setting message.
 */
using System;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using Xunit;

namespace HHDApp.Tests
{
    public class RuleTests
    {
        [Fact]
        public void UnixTimestampRoundTripsInLocalTime()
        {
            var local = new DateTime(2024, 7, 15, 13, 45, 30, DateTimeKind.Local);

            var stamp = DataHelpers.ConvertToUnixTimestamp(local);

            Assert.Equal(new DateTimeOffset(local).ToUnixTimeSeconds(), stamp);
            // The extension and the nullable overload both turn the stamp back into the same local
            // time.
            Assert.Equal(local, stamp.ConvertFromUnixTimestamp());
            Assert.Equal(local, DataHelpers.ConvertFromUnixTimestamp((int?)stamp));
        }

        [Fact]
        public void ForceConvertsAndRoundsPerUnit()
        {
            Assert.Equal("10 lbf", 10.0.GetForceStringWithLabel(ForceUnitsEnum.Pounds));
            // 10 lbf is 4.536 kgf, rounded here to one decimal, while 44.48 N rounds to a whole
            // 44.
            Assert.Equal(4.5, ((double?)10).GetRoundedForceInUnits(ForceUnitsEnum.KilogramsForce));
            Assert.Equal(44, ((double?)10).GetRoundedForceInUnits(ForceUnitsEnum.Newtons));
            Assert.Equal(459, ((double?)10).GetRoundedForceInUnits(ForceUnitsEnum.Kilopascals));
            Assert.Equal(9.9208, ForceUnitsUtility.GetForceInPoundsForDatabase(4.5, ForceUnitsEnum.KilogramsForce));
            Assert.Equal(11.0231, ForceUnitsUtility.RoundForceInPoundsForUnitsChange(10.3, ForceUnitsEnum.KilogramsForce));
            // The asserted values fit a round to whole target units and back to pounds: 10.3 lbf =
            // 4.67 kgf → 5 → 11.0231 lbf, and 12 lbf = 53.38 N → 53 → 11.9149 lbf.
            Assert.Equal(11.9149, ForceUnitsUtility.RoundForceInPoundsForUnitsChange(12, ForceUnitsEnum.Newtons));
        }

        [Theory]
        [InlineData(0x20, ForceUnitsEnum.Pounds)]
        [InlineData(0x10, ForceUnitsEnum.Newtons)]
        [InlineData(0x30, ForceUnitsEnum.KilogramsForce)]
        [InlineData(0x00, ForceUnitsEnum.Kilopascals)]
        [InlineData(0xEF, ForceUnitsEnum.Pounds)]
        public void GlobalSettingBitsGiveUnits(byte firstByte, ForceUnitsEnum units)
        {
            // Only the first byte of the two-byte message varies between cases.
            Assert.Equal(units, GlobalSettingInterpreter.HandleSettingReceived(new byte[] { firstByte, 0x00 }));
        }
    }
}
