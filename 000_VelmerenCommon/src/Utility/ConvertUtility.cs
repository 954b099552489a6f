/*
 * Each method calls IsEmpty first and passes the value to the matching System.Convert call only if
 * it is not empty, so culture, rounding and overflow follow Convert. For example, ToInt(2.5) gives
 * 2, ToInt(3.5) gives 4, and ToInt(3000000000L) throws OverflowException. The empty test looks
 * only at text, so " " is not empty: ToInt(" ") reaches Convert.ToInt32 and throws
 * FormatException, while ToInt("") gives 0. The non-Nullable forms cannot tell an empty value from
 * a real zero or false, but the Nullable forms return null for it.
 */
using System;

namespace Velmeren.Common.Utility
{
    /// <summary>
    /// Conversion of values that may be absent. Null, DBNull and a value whose text is empty give
    /// the type's default, or null for text and the Nullable forms; any other value goes through
    /// System.Convert.
    /// </summary>
    public static class ConvertUtility
    {
        public static string ToString(object value)
        {
            // An empty string comes back as null and never as "", so callers test for null only.
            return IsEmpty(value) ? null : Convert.ToString(value);
        }

        public static bool ToBoolean(object value)
        {
            // Text converts only when Boolean.Parse accepts it, so "1" throws FormatException,
            // while the integer 1 gives true.
            return IsEmpty(value) ? false : Convert.ToBoolean(value);
        }

        public static int ToInt(object value)
        {
            // Conversion from a fraction rounds to the nearest even integer rather than
            // truncating: 2.5 becomes 2 and -1.5 becomes -2.
            return IsEmpty(value) ? 0 : Convert.ToInt32(value);
        }

        public static int? ToIntNullable(object value)
        {
            return IsEmpty(value) ? (int?)null : Convert.ToInt32(value);
        }

        public static long ToLong(object value)
        {
            return IsEmpty(value) ? 0L : Convert.ToInt64(value);
        }

        public static long? ToLongNullable(object value)
        {
            return IsEmpty(value) ? (long?)null : Convert.ToInt64(value);
        }

        public static float ToFloat(object value)
        {
            return IsEmpty(value) ? 0F : Convert.ToSingle(value);
        }

        public static float? ToFloatNullable(object value)
        {
            return IsEmpty(value) ? (float?)null : Convert.ToSingle(value);
        }

        public static double ToDouble(object value)
        {
            return IsEmpty(value) ? 0D : Convert.ToDouble(value);
        }

        public static double? ToDoubleNullable(object value)
        {
            return IsEmpty(value) ? (double?)null : Convert.ToDouble(value);
        }

        public static uint ToUInt(object value)
        {
            return IsEmpty(value) ? 0U : Convert.ToUInt32(value);
        }

        public static uint? ToUIntNullable(object value)
        {
            return IsEmpty(value) ? (uint?)null : Convert.ToUInt32(value);
        }

        public static ulong ToULong(object value)
        {
            return IsEmpty(value) ? 0UL : Convert.ToUInt64(value);
        }

        public static ulong? ToULongNullable(object value)
        {
            return IsEmpty(value) ? (ulong?)null : Convert.ToUInt64(value);
        }

        public static decimal ToDecimal(object value)
        {
            return IsEmpty(value) ? 0M : Convert.ToDecimal(value);
        }

        public static decimal? ToDecimalNullable(object value)
        {
            return IsEmpty(value) ? (decimal?)null : Convert.ToDecimal(value);
        }

        public static DateTime ToDateTime(object value)
        {
            // An empty value gives DateTime.MinValue, so comparing against it is the only way to
            // spot one through this form.
            return IsEmpty(value) ? default(DateTime) : Convert.ToDateTime(value);
        }

        public static DateTime? ToDateTimeNullable(object value)
        {
            return IsEmpty(value) ? (DateTime?)null : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Empty means null, DBNull, or a value whose ToString gives "", the rule of
        /// VelmerenSqlBiluder.
        /// </summary>
        private static bool IsEmpty(object value)
        {
            // Null is tested first, so ToString is never called on a null reference.
            return value == null || Convert.IsDBNull(value) || string.IsNullOrEmpty(value.ToString());
        }
    }
}
