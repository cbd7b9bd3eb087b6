/*
 * Wraps an Item for display, reading title, icon and row colour from it when it is an AppLink; the
 * favorite flag writes through to that link and raises PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CyvaLix.DataObjects;

namespace CyvaLix.ViewModels
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        AppLink _appLink;
        bool _isFavorite;
        public AppLink AppLink {
            get
            {
                return _appLink;
            }
            set
            {
                // Replacing the link sends no notification and keeps the old favorite flag.
                _appLink = value;
            }
        }
        public bool IsFavorite {
            get
            {
                return _isFavorite;
            }
            set
            {
                // Only a real change writes through and notifies, so that path needs a non-null
                // link.
                if (_isFavorite != value)
                {
                    _isFavorite = value;
                    _appLink.IsFavorite = value;
                    OnPropertyChanged();
                }
            }
        }

        public ItemViewModel(Item item)
        {
            AppLink link = item as AppLink;
            if(link != null)
            {
                _appLink = link;
                // The field starts false, so only a true flag makes the setter run and write it
                // back.
                IsFavorite = link.IsFavorite;
            }

        }

        public string RowBackgroundColor
        {
            get
            {
               // These return null when the item was not an AppLink.
               return AppLink?.RowBackgroundColor;
            }
        }

        public string Title
        {
            get
            {
                return AppLink?.Title;
            }
        }

        public string IconUrl
        {
            get
            {
                return AppLink?.IconUrl;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
