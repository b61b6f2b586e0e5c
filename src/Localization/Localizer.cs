using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Ixvalin.Localization
{
    /// <summary>
    /// Turns a text key (the English text) into the text shown: the entry of Resources/strings.json when
    /// that table has one, else the key itself.
    /// </summary>
    public sealed class Localizer
    {
        private static readonly Localizer _default = new Localizer("strings");

        private readonly string _resource;

        private Localizer(string resource)
        {
            _resource = resource;
        }

        public static Localizer Default
        {
            get { return _default; }
        }

        public string this[string key]
        {
            get
            {
                var table = Resources.Load<TextAsset>(_resource);
                var value = table && key != null ? JObject.Parse(table.text)[key] : null;
                return value != null ? (string)value : key;
            }
        }
    } // Localizer
} // Ixvalin.Localization
