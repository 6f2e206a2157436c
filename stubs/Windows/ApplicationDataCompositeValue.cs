// Stand-in for Windows: a set of settings values under string keys.
using System;
using System.Collections.Generic;

namespace Windows.Storage
{
    public sealed class ApplicationDataCompositeValue : Dictionary<string, object>
    {
        public event Action MapChanged;

        /// <summary>
        /// A missing key reads as null, as on Windows.
        /// </summary>
        public new object this[string key]
        {
            get { return this.TryGetValue(key, out object value) ? value : null; }
            set
            {
                base[key] = value;
                this.MapChanged?.Invoke();
            }
        }
    }
}
