/*
 * Applies the settings resource to every [Configurable] field of an object, including fields
 * declared on its base classes. It walks the type chain with DeclaredOnly, so each field is
 * visited once. The parsed JSON is cached and parsed again only when Resources.Load returns a
 * different asset. With no asset, an empty object makes each field take its default or keep its
 * value.
 */
using System;
using System.Reflection;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Ixvalin.ComponentModel.Configuration
{
    /// <summary>
    /// The settings file (Resources/settings.json: one object of keys) applied to [Configurable] fields.
    /// </summary>
    public static class Settings
    {
        private const string Resource = "settings";

        private static TextAsset _source;
        private static JObject _values;

        public static void Apply(object target)
        {
            var values = Load();
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = (ConfigurableAttribute)Attribute.GetCustomAttribute(field, typeof(ConfigurableAttribute));
                    if (attribute == null)
                    {
                        continue;
                    }
                    // Indexing a JObject by a key it lacks gives null, which selects the
                    // attribute's default.
                    var value = values[attribute.Key];
                    if (value != null)
                    {
                        field.SetValue(target, Convert(value, field.FieldType));
                    }
                    else if (attribute.HasDefault)
                    {
                        field.SetValue(target, attribute.Default);
                    }
                }
            }
        }

        private static JObject Load()
        {
            var source = Resources.Load<TextAsset>(Resource);
            if (source != _source || _values == null)
            {
                _source = source;
                _values = source ? JObject.Parse(source.text) : new JObject();
            }
            return _values;
        }

        private static object Convert(JToken value, Type type)
        {
            if (type == typeof(Vector3))
            {
                // A Vector3 is read from a three-element JSON array, so [0, 1.5, 2] gives (0, 1.5,
                // 2); any other type uses Json.NET's conversion.
                return new Vector3((float)value[0], (float)value[1], (float)value[2]);
            }
            return value.ToObject(type);
        }
    } // Settings
} // Ixvalin.ComponentModel.Configuration
