/*
 * String-keyed dictionary of values passed into and out of services, whose lookups return null for
 * missing keys and which offers typed getters over them. The numeric, boolean, string and date
 * getters convert whatever is stored through ConvertUtility. The DataTable, list and dictionary
 * getters cast directly, so the stored object must be that type or null. Binary serialization goes
 * through Dictionary's own serialization support.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Velmeren.Common.Utility;

namespace Velmeren.Framework.Service
{
    [Serializable()]
    public class VelmerenServiceContainer : Dictionary<string, object>
    {
        public VelmerenServiceContainer()
            : base()
        {
        }

        /// <summary>
        /// Dictionary implements ISerializable, so a derived class needs this constructor to be
        /// deserialized; it hands the data straight to the base.
        /// </summary>
        protected VelmerenServiceContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Hides the Dictionary indexer so that a missing key reads as null instead of throwing
        /// KeyNotFoundException. Code that holds the object as a Dictionary&lt;string, object&gt;
        /// still uses the base indexer and gets its exception.
        /// </summary>
        public new object this[string key]
        {
            get
            {
                // A null key still throws, because ContainsKey rejects null.
                if (!this.ContainsKey(key)) {
                    return null;
                }

                return base[key];
            }
            set { base[key] = value; }
        }

        #region Value Getting Methods

        /// <summary>
        /// Each conversion getter reads through the null-returning indexer, so an absent key and a
        /// stored null reach ConvertUtility in the same way.
        /// </summary>
        public string GetString(string key)
        {
            return ConvertUtility.ToString(this[key]);
        }

        public bool GetBoolean(string key)
        {
            return ConvertUtility.ToBoolean(this[key]);
        }

        public int GetInt(string key)
        {
            return ConvertUtility.ToInt(this[key]);
        }

        public int? GetIntNullable(string key)
        {
            return ConvertUtility.ToIntNullable(this[key]);
        }

        public long GetLong(string key)
        {
            return ConvertUtility.ToLong(this[key]);
        }

        public long? GetLongNullable(string key)
        {
            return ConvertUtility.ToLongNullable(this[key]);
        }

        public float GetFloat(string key)
        {
            return ConvertUtility.ToFloat(this[key]);
        }

        public float? GetFloatNullable(string key)
        {
            return ConvertUtility.ToFloatNullable(this[key]);
        }

        public double GetDouble(string key)
        {
            return ConvertUtility.ToDouble(this[key]);
        }

        public double? GetDoubleNullable(string key)
        {
            return ConvertUtility.ToDoubleNullable(this[key]);
        }

        public uint GetUInt(string key)
        {
            return ConvertUtility.ToUInt(this[key]);
        }

        public uint? GetUIntNullable(string key)
        {
            return ConvertUtility.ToUIntNullable(this[key]);
        }

        public ulong GetULong(string key)
        {
            return ConvertUtility.ToULong(this[key]);
        }

        public ulong? GetULongNullable(string key)
        {
            return ConvertUtility.ToULongNullable(this[key]);
        }

        public decimal GetDecimal(string key)
        {
            return ConvertUtility.ToDecimal(this[key]);
        }

        public decimal? GetDecimalNullable(string key)
        {
            return ConvertUtility.ToDecimalNullable(this[key]);
        }

        public DateTime GetDateTime(string key)
        {
            return ConvertUtility.ToDateTime(this[key]);
        }

        public DateTime? GetDateTimeNullable(string key)
        {
            return ConvertUtility.ToDateTimeNullable(this[key]);
        }

        public object GetValue(string key)
        {
            return this[key];
        }

        /// <summary>
        /// A direct cast: an absent key gives null, while a value of another type throws
        /// InvalidCastException.
        /// </summary>
        public DataTable GetDataTable(string key)
        {
            return (DataTable)this[key];
        }

        /// <summary>
        /// The stored object must be a List&lt;T&gt; or derive from it; an array or another
        /// collection throws even if it holds T items.
        /// </summary>
        public List<T> GetList<T>(string key)
        {
            return (List<T>)this[key];
        }

        /// <summary>
        /// Returns a list of string-keyed dictionaries; a stored List&lt;Dictionary&lt;string,
        /// string&gt;&gt;, for example, does not cast and throws.
        /// </summary>
        public List<Dictionary<string, object>> GetList(string key)
        {
            return (List<Dictionary<string, object>>)this[key];
        }

        public List<Dictionary<TKey, TValue>> GetList<TKey, TValue>(string key)
        {
            return (List<Dictionary<TKey, TValue>>)this[key];
        }

        /// <summary>
        /// A nested VelmerenServiceContainer also casts here, since it derives from
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        public Dictionary<string, object> GetDictionary(string key)
        {
            return (Dictionary<string, object>)this[key];
        }

        public Dictionary<TKey, TValue> GetDictionary<TKey, TValue>(string key)
        {
            return (Dictionary<TKey, TValue>)this[key];
        }

        #endregion
    }
}
