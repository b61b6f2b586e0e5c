using System;

namespace Ixvalin.ComponentModel.Configuration
{
    /// <summary>
    /// Marks a view model field that takes its value from the settings file under the key; a key the
    /// file lacks gives the default, else the field keeps its own initial value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string key)
        {
            Key = key;
        }

        public ConfigurableAttribute(string key, object defaultValue) : this(key)
        {
            Default = defaultValue;
            HasDefault = true;
        }

        public string Key { get; private set; }

        public object Default { get; private set; }

        public bool HasDefault { get; private set; }
    } // ConfigurableAttribute
} // Ixvalin.ComponentModel.Configuration
