using System;
using System.Configuration;

namespace Velmeren.DataAccess
{
    /// <summary>
    /// Maps the "VelmerenDbCmdTimeout" configuration section, whose "dbCmdTimeout" collection
    /// holds one command timeout per id.
    /// </summary>
    public sealed class VelmerenDbCmdTimeoutConfigurationSectionHandler : ConfigurationSection
    {
        [ConfigurationProperty("dbCmdTimeout")]
        public DbCmdTimeoutElementCollection DbCmdTimeout
        {
            get { return (DbCmdTimeoutElementCollection)base["dbCmdTimeout"]; }
        }
    }

    /// <summary>
    /// Command timeouts keyed by id.
    /// </summary>
    public sealed class DbCmdTimeoutElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gives null for an id that is absent.
        /// </summary>
        public new DbCmdTimeoutElement this[string id]
        {
            get { return (DbCmdTimeoutElement)BaseGet(id); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DbCmdTimeoutElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DbCmdTimeoutElement)element).Id;
        }
    }

    /// <summary>
    /// One command timeout, in seconds.
    /// </summary>
    public sealed class DbCmdTimeoutElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get { return (string)base["id"]; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public Int32 Value
        {
            get { return (Int32)base["value"]; }
        }
    }
}
