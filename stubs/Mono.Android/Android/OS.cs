// Stands in for Xamarin.Android's Android.OS types that the app uses: Bundle and PersistableBundle.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>A map of string extras, as Android's Bundle.</summary>
    public class Bundle
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var pair in other._values)
                    _values[pair.Key] = pair.Value;
        }

        public string GetString(string key)
        {
            return key != null && _values.TryGetValue(key, out var value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }
    }

    /// <summary>A bundle the system keeps across reboots, as Android's PersistableBundle.</summary>
    public class PersistableBundle : Bundle
    {
    }
}
