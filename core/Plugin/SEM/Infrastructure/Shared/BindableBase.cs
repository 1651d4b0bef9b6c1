/*
 * Derived properties call Get and Set without a name, so CallerMemberName supplies the property's
 * own name as the dictionary key. Set raises PropertyChanged only when the stored value actually
 * differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// Keeps property values by name and raises PropertyChanged when one changes. A value never set reads as the
    /// default of its property's type.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected dynamic Get([CallerMemberName] string propertyName = null)
        {
            if (values.TryGetValue(propertyName, out var value))
            {
                return value;
            }
            // With nothing stored, reflection finds the property's type, so a value type reads as
            // its default, such as 0 for int, instead of null. A name that matches no property
            // reads as null.
            var type = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.PropertyType;
            return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            // The cast throws when the stored object is not a T, for example a boxed int read as
            // long.
            return values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        protected bool Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            // Comparing against default(T) when nothing is stored means that writing 0 to a fresh
            // int property stores nothing and raises no change.
            var old = values.TryGetValue(propertyName, out var stored) ? stored : default(T);
            if (Equals(old, value))
            {
                return false;
            }
            values[propertyName] = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises the change of the property that the expression reads, as in OnPropertyChanged(() => Name).</summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
