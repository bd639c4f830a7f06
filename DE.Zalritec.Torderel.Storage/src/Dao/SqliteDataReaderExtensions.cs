/*
 * Extension methods on SqliteDataReader that read one column by ordinal and turn a database NULL
 * into a C# null, so callers can tell a missing value apart from zero, false or an empty string.
 * For any other value, each method returns the result of the reader's matching typed getter.
 */
using System;
using Microsoft.Data.Sqlite;
namespace DE.Zalritec.Torderel.Storage.Dao
{
    public static class SqliteDataReaderExtensions
    {
        public static string GetNullableString(this SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        public static bool? GetNullableBoolean(this SqliteDataReader reader, int ordinal) {
            // The cast to bool? gives the conditional operator a single nullable result type,
            // because null and bool have no common type on their own.
            return reader.IsDBNull(ordinal) ? (bool?) null : reader.GetBoolean(ordinal);
        }

        public static DateTime? GetNullableDateTime(this SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (DateTime?) null : reader.GetDateTime(ordinal);
        }

        public static short? GetNullableInt16(this SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (short?) null : reader.GetInt16(ordinal);
        }

        public static int? GetNullableInt32(this SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (int?) null : reader.GetInt32(ordinal);
        }

        public static long? GetNullableInt64(this SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (long?) null : reader.GetInt64(ordinal);
        }
    }
}
