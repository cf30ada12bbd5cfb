/*
 * Base for view models that raise PropertyChanged when a property changes, and that carry a
 * navigation object subclasses use to pop pages. SetProperty stores a new value and notifies only
 * when the value differs. OnPropertyChanged passes handler exceptions to
 * ApplicationHelpers.HandleException and rethrows those it reports as unhandled.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelNavigation Navigation { get; set; }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals also covers nulls: two nulls count as equal, so no event is raised.
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }
    }
}
