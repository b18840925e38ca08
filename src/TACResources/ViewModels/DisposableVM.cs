/*
 * A base class for view models that gives property-change notification and a Dispose that runs the
 * subclass's cleanup once. SetField compares values with the default equality comparer and
 * notifies through OnPropertyChanged only when the value changes. Dispose sets Disposed before
 * calling OnDispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TACResources.ViewModels
{
    public class DisposableVM : INotifyPropertyChanged, IDisposable
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        // Raises one PropertyChanged event per name.
        public void OnPropertyChanged(params string[] names)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            // With no listeners or a null array, nothing is raised.
            if (handler == null || names == null)
            {
                return;
            }

            foreach (string name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        // Sets the field and notifies when the value differs; returns whether it changed.
        public bool SetField<T>(ref T field, T value, string name)
        {
            // Setting a bool that is already true returns false and raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(name);
            return true;
        }

        #endregion

        #region IDisposable

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            if (this.Disposed)
            {
                return;
            }

            // The flag is set before OnDispose, so a Dispose call made during OnDispose returns at
            // once.
            this.Disposed = true;
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion
    }
}
