using System.Collections.Generic;

namespace TACLibrary.Config
{
    // An in-memory store of a viewer's settings.
    public class ViewerSetting
    {
        #region Fields

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        #endregion

        #region Get/Set

        public T Get<T>(string key, T defaultValue)
        {
            T value;
            if (this.Get<T>(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        // False when the key is missing or its value is not a T.
        public bool Get<T>(string key, out T value)
        {
            object stored;
            if (this._values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Set<T>(string key, T value)
        {
            this._values[key] = value;
        }

        #endregion
    }
}
