/*
 * A single observable value. Writing through V or Set raises the parameterless ValueChanged only
 * when Equals finds the new value different, so writing the same value again raises nothing.
 */
using System;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// A value that others watch: a change raises ValueChanged.
    /// </summary>
    public class StateFlag<T>
    {
        private T value;

        public StateFlag(T value)
        {
            this.value = value;
        }

        public T V
        {
            get => value;
            set
            {
                if (!Equals(this.value, value))
                {
                    this.value = value;
                    ValueChanged?.Invoke();
                }
            }
        }

        public void Set(T value)
        {
            V = value;
        }

        public event Action ValueChanged;
    }
}
