using System;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace LorsaLio.Data
{
    public static partial class DataHelpers
    {
        /// <summary>
        /// Cached once, set by ConnectionAsync and reset by ClearConnection and DeleteDatabase; the
        /// Connection getter throws until it is set.
        /// </summary>
        private static SQLiteConnection connection;
        private static SQLiteConnection externalConnection;

        /// <summary>
        /// Shared by every repository so that reads and writes on the one connection never overlap.
        /// </summary>
        public static readonly Object DatabaseLock = new Object();

        /// <summary>
        /// Blocks on the platform task the first time. A null result is not cached, so the platform
        /// service is asked again on the next access.
        /// </summary>
        public static SQLiteConnection ExternalConnectionIfPresent => externalConnection ??
            (externalConnection = DependencyService.Get<ISQLite>().GetExternalConnectionIfPresent().Result);

        public static Boolean TableExists(SQLiteConnection conn, String tableName)
        {
            if (conn == null)
                throw new ArgumentNullException(nameof(conn));

            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));

            var sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?";
            // Matches only when exactly one table has this name. Views and indexes are ignored
            // because of the type filter.
            return conn.ExecuteScalar<Int32>(sql, tableName) == 1;
        }

        public static SQLiteConnection Connection
        {
            get
            {
                if (connection != null)
                    return connection;

                throw new Exception("Connection must be created using ConnectionAsync.");
            }
        }

        /// <summary>
        /// Callers must await this once before any repository is built, because the repository
        /// constructor reads Connection.
        /// </summary>
        public static async Task<SQLiteConnection> ConnectionAsync()
        {
            if (connection != null)
                return connection;

            connection = await DependencyService.Get<ISQLite>().GetConnection();
            return connection;
        }

        public static void ClearConnection()
        {
            // Forgets the cached connection first, so the next ConnectionAsync asks the platform
            // for a fresh one.
            connection = null;

            var service = DependencyService.Get<ISQLite>();
            service.ClearConnection();
        }

        public static void DeleteDatabase()
        {
            // The cached connection is dropped even when no platform service is registered.
            connection = null;

            var service = DependencyService.Get<ISQLite>();

            service?.DeleteDatabase();
        }

        static readonly DateTime Epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);

        public static DateTime? ConvertFromUnixTimestamp(Int32? timestamp)
        {
            if (timestamp.HasValue)
                return ConvertFromUnixTimestamp(timestamp.Value);

            return null;
        }

        /// <summary>
        /// Local time of a Unix timestamp, the inverse of ConvertToUnixTimestamp.
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(this Int32 timestamp)
        {
            return Epoch.AddSeconds(timestamp).ToLocalTime();
        }

        public static Int32? ConvertToUnixTimestamp(DateTime? date)
        {
            if (date.HasValue)
                return ConvertToUnixTimestamp(date.Value);

            return null;
        }

        /// <summary>
        /// Unspecified kind is treated as local time. Convert.ToInt32 rounds to the nearest second
        /// and throws OverflowException for dates after the Int32 range, early in 2038. For
        /// example, 1970-01-02 UTC gives 86400.
        /// </summary>
        public static Int32 ConvertToUnixTimestamp(DateTime date)
        {
            return Convert.ToInt32((date.ToUniversalTime() - Epoch).TotalSeconds);
        }
        
        /// <summary>
        /// Converts nullable bool to nullable int.
        /// </summary>
        /// <returns>The nullable int for nullable bool.</returns>
        /// <param name="value">Value.</param>
        public static Int32? NullableIntForNullableBool(Boolean? value)
        {
            if (!value.HasValue)
                return null;

            return IntForBool(value.Value);
        }

        /// <summary>
        /// Converts nullable int to nullable bool.
        /// </summary>
        /// <returns>The nullable bool for nullable int.</returns>
        /// <param name="value">Value.</param>
        public static Boolean? NullableBoolForNullableInt(Int32? value)
        {
            if (!value.HasValue)
                return null;

            return BoolForInt(value.Value);
        }
        
        /// <summary>
        /// Returns 1 if true, 0 if false, since SQLite doesn't support bit fields
        /// </summary>
        /// <returns>The int for bool.</returns>
        /// <param name="value">Value.</param>
        public static Int32 IntForBool(this Boolean value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Determines whether int value is true
        /// </summary>
        /// <returns><c>true</c> if this instance bool for int the specified value; otherwise, <c>false</c>.</returns>
        /// <param name="value">If set to <c>true</c> value.</param>
        public static Boolean BoolForInt(this Int32 value)
        {
            // Only exactly 1 reads as true, so 2 or -1 read as false.
            return value == 1 ? true : false;
        }
    }
}
