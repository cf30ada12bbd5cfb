using System;
using ElneLin.Common;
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
            Assert.Equal(local, stamp.ConvertFromUnixTimestamp());
            Assert.Equal(local, DataHelpers.ConvertFromUnixTimestamp((int?)stamp));
        }

        [Fact]
        public void LongPasswordEncryptsAndDecrypts()
        {
            var password = new string('x', 40) + "Ünïcødé password of some length";

            var cipher = StringCipher.Encrypt(password, "phrase");

            Assert.NotEqual(password, cipher);
            Assert.Equal(password, StringCipher.Decrypt(cipher, "phrase"));
        }

        [Fact]
        public void BcdDateDecodes()
        {
            var date = Functions.ConvertBcdDate(new byte[] { 0x24, 0x12, 0x31, 0x23, 0x59, 0x07 });

            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 7), date);
        }
    }
}
