/*
 * Holds an article's display and commerce data on top of Target, with computed properties that
 * combine flags and format values for binding. Only Rating and IsFavorite raise PropertyChanged;
 * every other property is a plain auto-property or computed getter, so a bound view does not learn
 * of their changes, and the derived properties are never announced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CyvaLix.DataObjects.Annotations;

namespace CyvaLix.DataObjects
{
    public class ArticlePartial : Target, INotifyPropertyChanged
    {
        public int AppId { get; set; }

        public int ParentMenuId { get; set; }

        public string Author { get; set; }

        public string AuthorThumbnailUrl => "IconUser.gif";

        public bool DisplayAuthor { get; set; }

        public DateTimeOffset PublishedAt { get; set; }

        public bool DisplayPublishedAt { get; set; }

        public bool HasCalendar { get; set; }

        public DateTimeOffset? StartsAt { get; set; }

        public DateTimeOffset? EndsAt { get; set; }

        public bool CanEdit { get; set; }

        public bool IsDraft { get; set; }

        public bool AllowDonations { get; set; }

        public bool AllowPurchase { get; set; }

        public double Price { get; set; }

        public string Currency { get; set; }

        public int? QuantityAvailableForPurchase { get; set; }

        public bool LimitedQuantityAvailableForPurchase { get; set; }

        public bool PartialItemsCanBeBought { get; set; }

        public bool AllowDonationsOrPurchase => AllowDonations || AllowPurchase;

        /// <summary>
        /// Upper-cases the currency and formats the price to two decimals under the current
        /// culture, e.g. "eur" and 12.5 give "EUR 12.50"; a null Currency yields an empty string.
        /// </summary>
        public string PriceWithCurrency => Currency != null ? string.Format("{0} {1:f2}", Currency.ToUpper(), Price) : string.Empty;

        /// <summary>
        /// False whenever donations or purchase are allowed; otherwise it mirrors
        /// DisplayIsFavorite.
        /// </summary>
        public bool DisplayIsFavoriteAndNotAllowedForDonationsAndPurchased => AllowDonations || AllowPurchase ? false : DisplayIsFavorite;

        private double _rating = 0.0;
        public double Rating
        {
            get { return _rating; }
            set
            {
                // Uses Equals rather than == so that NaN assigned over NaN counts as unchanged and
                // raises no event.
                if (value.Equals(_rating)) return;
                _rating = value;
                OnPropertyChanged("Rating");
            }
        }

        public bool DisplayRating { get; set; }

        public Guid ArticleGuid { get; set; }

        private bool _isFavorite;
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (value == _isFavorite) return;
                _isFavorite = value;
                OnPropertyChanged("IsFavorite");
            }
        }

        public bool DisplayIsFavorite { get; set; }

        /// <summary>
        /// Converts to the device's local time before formatting as day.month.year. then
        /// hours:minutes in 24-hour form.
        /// </summary>
        public string PublishedAtText => PublishedAt.LocalDateTime.ToString("dd.MM.yyyy. HH:mm");

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
