using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace Plugin.SEM.Datastructures
{
    /// <summary>
    /// A dictionary that several threads may change at once. A value put in through this type that changes one of
    /// its properties raises ValuePropertyChanged with the value and the property's name.
    /// </summary>
    public class ValueNotifyingConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        public event EventHandler<(TValue, string)> ValuePropertyChanged;

        public new TValue this[TKey key]
        {
            get => base[key];
            set
            {
                Watch(value);
                base[key] = value;
            }
        }

        public new bool TryAdd(TKey key, TValue value)
        {
            Watch(value);
            return base.TryAdd(key, value);
        }

        private void Watch(TValue value)
        {
            if (value is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= Value_PropertyChanged;
                notifying.PropertyChanged += Value_PropertyChanged;
            }
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValuePropertyChanged?.Invoke(this, ((TValue)sender, e.PropertyName));
        }
    }
}
