/*
 * Holds one auction's data for data-bound UI and raises change notifications for the bid-related
 * values that change while the auction runs. CopyDataToCollections copies the plain donation and
 * bid lists into observable collections, newest first, and the UI binds to those collections.
 * Remaining time text, discount text and donation sum are computed on each read. Of these, only
 * Discount and DonationsSum raise notifications: Discount from the CurrentBid setter, DonationsSum
 * from CopyDataToCollections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CyvaLix.Annotations;
using CyvaLix.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CyvaLix.Models
{
	public class AuctionDto : INotifyPropertyChanged
	{
		private double _currentBid;
		private int _activeBids;
		private double _myLastBid;
		private string _lastBidder;
		private bool _favoriteAuction;


		/// <summary>
		/// The collections are created up front so that CopyDataToCollections and DonationsSum can
		/// use them without null checks.
		/// </summary>
		public AuctionDto()
		{
			BidsCollection = new ObservableCollection<BidDto>();
			DonationsCollection = new ObservableCollection<DonationDto>();
		}

		public Guid Id { get; set; }

		public string Title { get; set; }

		public double MinimumBid { get; set; }

		public double CurrentBid
		{
			get { return _currentBid; }
			set
			{
				if (value.Equals(_currentBid))
				{
					return;
				}
				_currentBid = value;
				// Discount and EstimatedValueMinusCurrentBid are derived from CurrentBid and have
				// no setters, so their notifications are raised here as well.
				OnPropertyChanged("CurrentBid");
				OnPropertyChanged("Discount");
				OnPropertyChanged("EstimatedValueMinusCurrentBid");
			}
		}

		public DateTimeOffset EndsAt { get; set; }

		public FormattedString RemainingTimeLong
		{
			get
			{
				// The text is built fresh on each read and is never notified, so it only changes
				// when a binding reads it again.
				var fs = new FormattedString();
				fs.Spans.Add(new Span {Text = RemainingTimeShort, FontSize = 12});
				fs.Spans.Add(new Span {Text = String.Format(" ({0:g})", EndsAt.ToLocalTime()), FontSize = 9});
				return fs;
			}
		}

		public string RemainingTimeShort
		{
			get
			{
				// The casts truncate: 1.5 days shows 1 day and 90 minutes shows 1 hour. Exactly
				// one hour fails the strict check and shows 60 minutes.
				var timeRemaining = EndsAt - DateTimeOffset.UtcNow;
				if (timeRemaining.TotalDays >= 1)
				{
					return String.Format("{0} {1}", (int) timeRemaining.TotalDays, AppResources.DaysRemaining);
				}
				if (timeRemaining.TotalHours > 1)
				{
					return String.Format("{0} {1}", (int) timeRemaining.TotalHours, AppResources.HoursRemaining);
				}
				return String.Format("{0} {1}", (int) timeRemaining.TotalMinutes, AppResources.MinutesRemaining);
			}
		}

		[JsonIgnore]
		public string Discount
		{
			get
			{
				// The custom format multiplies by 100. A bid of 75 against a value of 100 gives 1
				// - 0.75 = 0.25, shown as 25 % off.
				if (EstimatedValue > CurrentBid)
				{
					return (1 - (CurrentBid / EstimatedValue)).ToString("## % off");
				}
				if (EstimatedValue < CurrentBid)
				{
					return ((CurrentBid / EstimatedValue) - 1).ToString("## % over");
				}
				return "100%"; // EQ!
			}
		}

		[JsonIgnore]
		public double EstimatedValueMinusCurrentBid
		{
			get { return EstimatedValue - CurrentBid; }
		}


		public double EstimatedValue { get; set; }

		public int ActiveBids
		{
			get { return _activeBids; }
			set
			{
				if (value == _activeBids)
				{
					return;
				}
				_activeBids = value;
				OnPropertyChanged("ActiveBids");
			}
		}

		public double BidStep { get; set; }

		public double MyLastBid
		{
			get { return _myLastBid; }
			set
			{
				if (value.Equals(_myLastBid))
				{
					return;
				}
				_myLastBid = value;
				OnPropertyChanged("MyLastBid");
			}
		}

		public string LastBidder
		{
			get { return _lastBidder; }
			set
			{
				if (value == _lastBidder)
				{
					return;
				}
				_lastBidder = value;
				OnPropertyChanged("LastBidder");
			}
		}

		public string ImageUrl { get; set; }

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }

		public string Address { get; set; }

		public string Supporting { get; set; }

		public string Description { get; set; }

		public string AdditionalDetails { get; set; }

		public string Legal { get; set; }

		public string Shipping { get; set; }

		public bool FavoriteAuction
		{
			get { return _favoriteAuction; }
			set
			{
				if (value == _favoriteAuction)
				{
					return;
				}
				_favoriteAuction = value;
				OnPropertyChanged("FavoriteAuction");
			}
		}

		public ObservableCollection<DonationDto> DonationsCollection { get; set; }

		public ObservableCollection<BidDto> BidsCollection { get; set; }

		public List<DonationDto> Donations { get; set; }

		public List<BidDto> Bids { get; set; }

		public string DonationsSum
		{
			get
			{
				return String.Format("{0}: ${1:F2}", AppResources.Sum, DonationsCollection.Sum(x => x.Amount));
			}
		}


		public void CopyDataToCollections()
		{
			// Clearing first lets this be called again without duplicating entries. A null list
			// leaves its collection empty.
			DonationsCollection.Clear();
			if (Donations != null)
			{
				foreach (var d in Donations.OrderByDescending(x => x.DonatedAt))
				{
					DonationsCollection.Add(d);
				}
			}
			BidsCollection.Clear();
			if (Bids != null)
			{
				foreach (var b in Bids.OrderByDescending(x => x.BidAt))
				{
					BidsCollection.Add(b);
				}
			}
			// DonationsSum sums DonationsCollection but has no setter, so its change is announced
			// after the refill.
			OnPropertyChanged("DonationsSum");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The null-conditional invoke skips the call when nothing has subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
