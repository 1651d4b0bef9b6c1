using System;
using System.Collections.Generic;
using System.Windows;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared
{
    public class LimitedValueViewModel<T> : LimitedValue where T : IComparable
    {
        #region Members

        T minimum, maximum;
        T value;

        Visibility visibility;
        /// <summary>
        /// A new instance starts read-only, and setting it to true raises nothing.
        /// </summary>
        bool isReadOnly = true;

        #endregion

        #region Constructor
        public LimitedValueViewModel(T minimum, T maximum)
        {
            // Minimum is set before Maximum while the field still holds the default of T, so for
            // numbers the first coercion compares against a maximum of zero.
            Minimum = minimum;
            Maximum = maximum;
        }
        #endregion

        #region Public Properties

        public T Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                OnPropertyChanged(() => Minimum);
                OnPropertyChanged(() => MinimumStr);
                // Re-applies the new bound to the current value. Because the Value setter rejects
                // out-of-range input, the old value stays when the new minimum is above the
                // current maximum, e.g. Min=10 with Max=5.
                Value = CoerceWithinLimits(Value); // Update with limits
            }
        }

        /// <summary>
        /// Minimum value, converted to string 
        /// </summary>
        public virtual string MinimumStr
        {
            get { return (Minimum != null) ? Minimum.ToString() : ""; }
        }

        public T Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;

                OnPropertyChanged(() => Maximum);
                OnPropertyChanged(() => MaximumStr);
                Value = CoerceWithinLimits(Value); // Update with limits
            }
        }

        /// <summary>
        /// Maximum value, converted to string 
        /// </summary>
        public virtual string MaximumStr
        {
            get { return (Maximum != null) ? Maximum.ToString() : ""; }
        }

        public T Value
        {
            get { return value; }
            set
            {
                bool hasChanged = false;
                T oldValue = this.value;
                // Only a value inside Minimum..Maximum that differs from the current one is
                // stored; anything else leaves the field as it was. Either way both notifications
                // below still fire, so a binding that pushed a rejected value is re-read and snaps
                // back.
                if ((Comparer<T>.Default.Compare(value, Minimum) >= 0) && (Comparer<T>.Default.Compare(value, Maximum) <= 0) &&
                    !(EqualityComparer<T>.Default.Equals(this.value, value)))
                {
                    hasChanged = true;
                    this.value = value;
                }

                OnPropertyChanged(() => Value);
                OnPropertyChanged(() => ValueStr);

                // Raised only for a real, in-range change; the property notifications above fire
                // regardless.
                if (hasChanged) OnValueChangedByValueProperty(oldValue, value);
            }
        }

        /// <summary>
        /// Value as a string - allows binding to numeric fields and specifying formats in XAML
        /// </summary>
        public virtual string ValueStr
        {
            get
            {
                return (Value != null) ? Value.ToString() : "";
            }
            set
            {
                try
                {
                    T oldValue = Value;
                    // Convert.ChangeType throws on text that does not parse, e.g. "abc" for an
                    // int, and the catch below handles it. Text that parses but is out of range
                    // does not throw; it is dropped silently by the Value setter.
                    Value = (T)Convert.ChangeType(value, typeof(T));
                    // Raised even when the Value setter rejected the input, in which case old and
                    // new values are equal.
                    OnValueChangedByValueStrProperty(oldValue, Value);
                }
                catch
                {
                    // Re-notifies so the bound text box shows the stored value again instead of
                    // the unparsable text.
                    OnPropertyChanged(() => Value);
                    OnPropertyChanged(() => ValueStr);
                }
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // Notifies and raises ReadOnlyChanged only on an actual change.
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    OnPropertyChanged(() => IsReadOnly);
                    OnReadOnlyChanged();
                }
            }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnPropertyChanged(() => Visibility);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Quickly update this value. Will set the value but won't check for limits/validity
        /// or fire the VallueChanged events. 
        /// </summary>
        /// <param name="newValue"></param>
        public void SetValueNoLimitsCheck(T newValue)
        {
            // Writes the field directly, so the value may lie outside the bounds until a later
            // coercion.
            value = newValue;
            OnPropertyChanged(() => Value);
            OnPropertyChanged(() => ValueStr);
        }

        /// <summary>
        /// Set minimum/maximum w/o trying to update the value.
        /// This routine will throw an exception if minValue > maxValue
        /// This might be useful if you need to set a new max before
        /// you update the value.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        public void SetMinimumMaximumNoValueCheck(T minValue, T maxValue)
        {
            // Equal bounds are allowed; a null minValue throws a NullReferenceException here,
            // since CompareTo is called on it.
            if (minValue.CompareTo(maxValue) > 0) throw new Exception("minValue, maxValue arguments are in incorrect order!");
            // The current value is not coerced, so it may lie outside the new range.
            minimum = minValue;
            maximum = maxValue;
            OnPropertyChanged(() => Minimum);
            OnPropertyChanged(() => MinimumStr);
            OnPropertyChanged(() => Maximum);
            OnPropertyChanged(() => MaximumStr);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Given a T value, coerce it to stay within the Minimum..Maximum boundaries
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        T CoerceWithinLimits(T newValue)
        {
            if (Comparer<T>.Default.Compare(newValue, Minimum) < 0)
            {
                newValue = Minimum;
            }
            else if (Comparer<T>.Default.Compare(newValue, Maximum) > 0)
            {
                newValue = Maximum;
            }
            return newValue;
        }

        /// <summary>
        /// Set value with in range - clip inside the Min..Max range
        /// </summary>
        public void CoerceWithinLimits()
        {
            // Goes through the Value setter, so the ValueChangedByValueProperty event fires when
            // clipping changes the value.
            if (Comparer<T>.Default.Compare(Value, Minimum) < 0)
            {
                Value = Minimum;
            }
            else if (Comparer<T>.Default.Compare(Value, Maximum) > 0)
            {
                Value = Maximum;
            }
        }
        #endregion

        #region Events
        public event EventHandler<ValueChangeEventArgs<T>> ValueChangedByValueProperty;
        public event EventHandler<ValueChangeEventArgs<T>> ValueChangedByValueStrProperty;

        void OnValueChangedByValueProperty(T oldValue, T newValue)
        {
            ValueChangedByValueProperty?.Invoke(this, new ValueChangeEventArgs<T>(oldValue, newValue));
        }

        void OnValueChangedByValueStrProperty(T oldValue, T newValue)
        {
            ValueChangedByValueStrProperty?.Invoke(this, new ValueChangeEventArgs<T>(oldValue, newValue));
        }

        public event EventHandler ReadOnlyChanged;
        public void OnReadOnlyChanged()
        {
            ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// ToString returns a status string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Value={0}, Min={1}, Max={2}", ValueStr, MinimumStr, MaximumStr);
        }

        #endregion
    }
}
