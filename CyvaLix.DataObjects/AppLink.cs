/*
 * Extends Item with a favorite flag that raises PropertyChanged only when its value actually
 * changes, so bound views can refresh a favorite marker without redundant notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CyvaLix.DataObjects.Annotations;

namespace CyvaLix.DataObjects
{
    public class AppLink : Item, INotifyPropertyChanged
    {
        private bool _isFavorite;
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                // Returning early on an equal value keeps repeated assignments from firing change
                // events.
                if (value == _isFavorite) return;
                _isFavorite = value;
                OnPropertyChanged("IsFavorite");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
