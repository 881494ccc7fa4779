/*
 * Gives derived view models change notification, raising PropertyChanged only when SetProperty
 * receives a value that differs from the stored one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralleria.VOCALOID
{
    public class AudioMixdownInfoBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(field, value)) return false;
            field = value;
            // Raised after the assignment, so handlers that read the property see the new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
