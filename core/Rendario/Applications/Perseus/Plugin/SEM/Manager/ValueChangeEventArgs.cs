/*
 * Event data that holds a value before and after a change, both fixed at construction.
 */
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class ValueChangeEventArgs<T> : EventArgs
    {
        public ValueChangeEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
