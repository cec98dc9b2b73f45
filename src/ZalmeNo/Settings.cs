/*
 * Keeps a process-wide store of named values alongside named events. Set stores a value and then
 * invokes the listeners registered under the same key, passing the value. SilentSet only stores,
 * and Settings.Invoke only fires the event. Typed getters return the default for a key that was
 * never stored.
 */
using System;
using System.Collections.Generic;

namespace ZalmeNo
{
    public static class Settings
    {
        public static SettingsModel Model { get; } = new SettingsModel();

        public static void Invoke(string name, object arg)
        {
            Model.EventManager.Invoke(name, arg);
        }
    }

    public class SettingsModel
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public EventManager EventManager { get; } = new EventManager();

        public string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return Get(key, defaultValue);
        }

        public void Set(string key, object value)
        {
            SilentSet(key, value);
            EventManager.Invoke(key, value);
        }

        public void SilentSet(string key, object value)
        {
            _values[key] = value;
        }

        private T Get<T>(string key, T defaultValue)
        {
            // The stored object is cast, not converted, so a boxed int read through GetLong throws
            // InvalidCastException; store longs as long, as in -1500L.
            return _values.TryGetValue(key, out var value) ? (T) value : defaultValue;
        }
    }

    public class EventManager
    {
        private readonly Dictionary<string, List<Action<object>>> _listeners =
            new Dictionary<string, List<Action<object>>>();

        public void AddListener(string name, Action<object> listener)
        {
            // Adding the same listener twice makes it run twice, and no listener is ever removed.
            if (!_listeners.TryGetValue(name, out var listeners))
                _listeners[name] = listeners = new List<Action<object>>();
            listeners.Add(listener);
        }

        public void Invoke(string name, object arg)
        {
            // Listeners run synchronously in the order they were added; a name with no listeners
            // does nothing.
            if (_listeners.TryGetValue(name, out var listeners))
                listeners.ForEach(listener => listener(arg));
        }
    }
}
