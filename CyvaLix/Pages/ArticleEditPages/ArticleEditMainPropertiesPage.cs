/*
 * Builds an edit page whose title editor and promotion, rating and draft switches bind two-way to
 * an article, so edits are written straight back into it. The article is also the binding context,
 * but location and picture are driven by handlers rather than bindings. The location switch is
 * bound one way. Its change handler uses an action sheet to fetch the current position or reuse
 * the stored one, writes address, coordinates and HasLocation, then rebuilds the location label.
 * Tapping the picture offers a new photo, a gallery pick or removal. A chosen photo is copied into
 * memory, uploaded through App.DataService, and the returned URLs are stored on the article and
 * shown.
 */
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.Enums;
using ImageSource = Xamarin.Forms.ImageSource;
using Acr.UserDialogs;

namespace CyvaLix.Pages.ArticleEditPages
{
    public class ArticleEditMainPropertiesPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Edited in place: bindings and handlers write straight into this instance, so the
        /// caller's object holds every change made on the page.
        /// </summary>
        private readonly ArticleFull _article;
        /// <summary>
        /// Kept so the image handlers can set Source directly after they change ImageUrl or
        /// IconUrl.
        /// </summary>
        private readonly CachedImage _mainImage;
        /// <summary>
        /// Not bound; FormatStringForAddressLabel must be called again and its result assigned here
        /// whenever the location changes.
        /// </summary>
        private readonly Label _locationLabel;

        #endregion
        #region Constructor

        public ArticleEditMainPropertiesPage(ArticleFull article)
        {
            _article = article;
            // Every binding below resolves its path against the article; for example "Title" reads
            // and writes _article.Title.
            BindingContext = _article;

            Title = AppResources.ArticleEditMainPropertiesPageTitle;
            Icon = "ic_new_article.png";

            // Thirteen fixed-height rows in one column, 595 units in total before the 20-unit
            // padding, hence the ScrollView. Odd rows 1, 3, 5, 7, 9 and 11 hold controls and even
            // rows are spacers, so a new control needs both a row definition and its index in
            // Children.Add.
            var mainGrid = new Grid
            {
                Padding = new Thickness(20),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(10)},
                    new RowDefinition {Height = new GridLength(20)},
                    new RowDefinition {Height = new GridLength(10)},
                    new RowDefinition {Height = new GridLength(60)},
                    new RowDefinition {Height = new GridLength(10)},
                    new RowDefinition {Height = new GridLength(20)},
                    new RowDefinition {Height = new GridLength(15)},
                    new RowDefinition {Height = new GridLength(100)},
                    new RowDefinition {Height = new GridLength(10)},
                    new RowDefinition {Height = new GridLength(240)},
                    new RowDefinition {Height = new GridLength(10)},
                    new RowDefinition {Height = new GridLength(80)},
                    new RowDefinition {Height = new GridLength(10)}
                }
            };

            // Children.Add(view, 0, 1) places the view in column 0, row 1.
            mainGrid.Children.Add(new Label
            {
                Text = AppResources.ArticleEditMainPropertiesPageTitleLabelText,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            }, 0, 1);

            var titleEditor = new Editor
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Silver
            };
            // Two-way, so each text change writes the article's Title.
            titleEditor.SetBinding(Editor.TextProperty, new Binding("Title", BindingMode.TwoWay));
            mainGrid.Children.Add(titleEditor, 0, 3);

            mainGrid.Children.Add(new Label
            {
                Text = AppResources.ArticleEditMainPropertiesPageImageTitleLabelText,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            }, 0, 5);

            // Writes the placeholder name into the article itself before the binding reads it, so
            // the article holds that value rather than an empty ImageUrl until a photo is
            // uploaded.
            if (string.IsNullOrWhiteSpace(_article.ImageUrl))
            {
                _article.ImageUrl = "Add_image.png";
            }

            _mainImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 135,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The command starts the async void handler without awaiting it; MainImageTapped
            // catches its own exceptions.
            _mainImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => MainImageTapped())
            });


            // The image source starts from ImageUrl; the handlers below set it again when they
            // change the picture, since ImageUrl raises no change notice.
            _mainImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.TwoWay));

            mainGrid.Children.Add(_mainImage, 0, 7);

            var isPromotedswitchCell = new SwitchCell
            {
                Text = AppResources.ArticleEditMainPropertiesPageIsPromotedSwitchCellText
            };
            // Two-way like the rating and draft cells below, so flipping the switch writes the
            // flag directly.
            isPromotedswitchCell.SetBinding(SwitchCell.OnProperty, new Binding("IsPromoted", BindingMode.TwoWay));

            var hasLocationSwitchCell = new SwitchCell
            {
                Text = AppResources.ArticleEditMainPropertiesPageHasLocationSwitchCellText
            };
            // One-way, so toggling never writes HasLocation itself; only the handler sets it after
            // a location is chosen, and it may turn the switch back off.
            hasLocationSwitchCell.SetBinding(SwitchCell.OnProperty, new Binding("HasLocation", BindingMode.OneWay));
            hasLocationSwitchCell.OnChanged += HasLocationSwitchCell_OnChanged;

            var displayRatingSwitchCell = new SwitchCell
            {
                Text = AppResources.ArticleEditMainPropertiesPageDisplayRatingSwitchCellText
            };
            displayRatingSwitchCell.SetBinding(SwitchCell.OnProperty, new Binding("DisplayRating", BindingMode.TwoWay));

            var isDraftSwitchCell = new SwitchCell
            {
                Text = AppResources.ArticleEditMainPropertiesPageIsDraftSwitchCellText
            };
            isDraftSwitchCell.SetBinding(SwitchCell.OnProperty, new Binding("IsDraft", BindingMode.TwoWay));

            // A single settings section; the four cells appear in the order listed.
            var tableView = new TableView
            {
                VerticalOptions = LayoutOptions.Start,
                Root = new TableRoot
                {
                    new TableSection
                    {
                        isPromotedswitchCell,
                        hasLocationSwitchCell,
                        displayRatingSwitchCell,
                        isDraftSwitchCell
                    }
                },
                Intent = TableIntent.Settings
            };

            mainGrid.Children.Add(tableView, 0, 9);

            // Filled once here from the article's current location; later updates come only from
            // the location handler.
            _locationLabel = new Label
            {
                FormattedText = FormatStringForAddressLabel(),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start
            };

            mainGrid.Children.Add(_locationLabel, 0, 11);

            Content = new ScrollView {Content = mainGrid};
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Builds the location text as spans: a heading, then either the not-chosen message or the
        /// address label, address, coordinates label and coordinates, each on its own line. It is
        /// called at construction and after each location change that does not return early.
        /// </summary>
        private FormattedString FormatStringForAddressLabel()
        {
            var formattedString = new FormattedString();

            formattedString.Spans.Add(new Span
            {
                Text = $"{AppResources.ArticleEditMainPropertiesPageAddressFormattedStringChoosenLocation}:\n",
            });

            if (_article.HasLocation)
            {
                formattedString.Spans.Add(new Span
                {
                    Text = $"{AppResources.ArticleEditMainPropertiesPageAddressFormattedStringAddress}:\n",
                });

                formattedString.Spans.Add(new Span
                {
                    Text = $"{_article.Address}\n",
                });

                formattedString.Spans.Add(new Span
                {
                    Text = $"{AppResources.ArticleEditMainPropertiesPageAddressFormattedStringCoordinates}:\n",
                });

                // F6 gives six decimals in the current culture: latitude 45.5 and longitude 15.25
                // give "45.500000, 15.250000", or "45,500000, 15,250000" where the decimal
                // separator is a comma.
                formattedString.Spans.Add(new Span
                {
                    Text = $"{_article.Latitude:F6}, {_article.Longitude:F6}",
                });
            }
            else
            {
                formattedString.Spans.Add(new Span
                {
                    Text = AppResources.ArticleEditMainPropertiesPageAddressFormattedStringLocationNotChoosen
                });
            }

            return formattedString;
        }

        /// <summary>
        /// Runs on every toggle, including toggles caused by this code setting On. The whole body
        /// sits in try because an exception escaping an async void handler cannot be caught by any
        /// caller.
        /// </summary>
        private async void HasLocationSwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                // Setting On from code, as below, raises this event again; when the new value
                // already matches HasLocation it returns at once, so the second call never reopens
                // the sheet.
                if (e.Value.Equals(_article.HasLocation))
                {
                    return;
                }

                if (e.Value)
                {
                    // Keys are the localized button texts, which the sheet hands back and
                    // TryGetValue maps to an action. Add throws on a duplicate key, so the two
                    // resource strings must differ, or the outer catch takes over.
                    var actions = new Dictionary<string, ActionSheetActions>();

                    actions.Add(AppResources.ActionSheetUseCurrentLocation, ActionSheetActions.UseCurrentLocation);

                    // The previous location is the address and coordinates still stored on the
                    // article from before the switch was turned off.
                    if (!string.IsNullOrWhiteSpace(_article.Address))
                    {
                        actions.Add(AppResources.ActionSheetUsePreviousLocation, ActionSheetActions.UsePreviousLocation);
                    }

                    // No destruction button is passed; awaiting yields the text of the button
                    // pressed.
                    var action = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null, actions.Keys.ToArray());

                    // A dismissed or cancelled sheet turns the switch back off and returns early,
                    // which also skips the label refresh.
                    if (string.IsNullOrEmpty(action))
                    {
                        ((SwitchCell)sender).On = false;
                        return;
                    }

                    // A text that is not a key skips the switch and falls through to the refresh
                    // below, where the switch follows HasLocation.
                    if (actions.TryGetValue(action, out var result))
                    {
                        switch (result)
                        {
                            case ActionSheetActions.UseCurrentLocation:

                                UserDialogs.Instance.ShowLoading(AppResources.FetchingLocationMessage, MaskType.Black);

                                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                                {
                                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.LocationServiceTurnedOffMessage, 2000);
                                    // Turns the switch back off and returns before the label
                                    // refresh, as HasLocation stays false.
                                    ((SwitchCell)sender).On = false;
                                    return;
                                }

                                var locator = CrossGeolocator.Current;
                                locator.DesiredAccuracy = 100;
                                // Waits up to 20 seconds, with no cancellation token and no
                                // heading. A null position takes the error branch below, and an
                                // exception from the plugin lands in the outer catch.
                                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, false);

                                if (position != null)
                                {
                                    // Only the first reverse-geocoded address is used; an empty
                                    // result gives null and the error branch.
                                    var address = (await locator.GetAddressesForPositionAsync(position)).FirstOrDefault();

                                    if (address != null)
                                    {
                                        // For example, Thoroughfare "Main St", Locality "Town" and
                                        // CountryName "Land" give "Main St, Town, Land"; a null
                                        // part leaves an empty slot, as in ", Town, Land".
                                        _article.Address = $"{address.Thoroughfare}, {address.Locality}, {address.CountryName}";
                                        _article.Latitude = position.Latitude;
                                        _article.Longitude = position.Longitude;
                                        // Set after address and coordinates, so the label rebuilt
                                        // below reads the new values.
                                        _article.HasLocation = true;

                                        UserDialogs.Instance.HideLoading();
                                    }
                                    else
                                    {
                                        // Both failure branches leave HasLocation false, so the
                                        // refresh below turns the switch off; the 200 ms delay
                                        // separates hiding the loading dialog from showing the
                                        // error image.
                                        UserDialogs.Instance.HideLoading();

                                        await System.Threading.Tasks.Task.Delay(200);

                                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                    }
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();

                                    await System.Threading.Tasks.Task.Delay(200);

                                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                }
                                break;

                            case ActionSheetActions.UsePreviousLocation:
                                // Only the flag changes; the Address, Latitude and Longitude kept
                                // from before are shown again.
                                _article.HasLocation = true;
                                break;
                        }
                    }
                }
                else
                {
                    // Address and coordinates are kept, which is what offers the previous-location
                    // option the next time the switch is turned on.
                    _article.HasLocation = false;
                }

                // Rebuilt after every path that does not return early, including turning the
                // switch off; the switch is set back to HasLocation, so a cancelled sheet or a
                // failed lookup leaves it off.
                ((SwitchCell)sender).On = _article.HasLocation;
                _locationLabel.FormattedText = FormatStringForAddressLabel();
            }
            catch (Exception ex)
            {
                // Shows a generic error and reports the exception; the switch and label stay as
                // they were when it was thrown.
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);

                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ArticleEditMainPropertiesPage"},
                    {"Method", "HasLocationSwitchCell_OnChanged"}
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Offers a new photo, a gallery pick or removal. Both upload branches copy the chosen file
        /// into memory, upload it, then store the returned URLs on the article and show the icon
        /// URL.
        /// </summary>
        private async void MainImageTapped()
        {
            try
            {
                var actions = new Dictionary<string, ActionSheetActions>();

                actions.Add(AppResources.ActionSheetNewPhoto, ActionSheetActions.NewPhoto);
                actions.Add(AppResources.ActionSheetChooseFromGallery, ActionSheetActions.ChooseFromGallery);
                actions.Add(AppResources.ActionSheetRemovePhoto, ActionSheetActions.RemovePhoto) ;

                var action = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null, actions.Keys.ToArray());

                // Null or empty means the sheet was dismissed; any other text that is not a key
                // fails TryGetValue below, and in both cases nothing changes.
                if (string.IsNullOrEmpty(action))
                {
                    return;
                }

                if (actions.TryGetValue(action, out ActionSheetActions result))
                {
                    switch (result)
                    {
                        case ActionSheetActions.RemovePhoto:
                            {
                                // Both URLs go back to the placeholder set at construction, so the
                                // article no longer points at an uploaded image.
                                _article.ImageUrl = "Add_image.png";
                                _article.IconUrl = "Add_image.png";

                                // ImageUrl raises no change notice, so the picture is set as after
                                // an upload.
                                _mainImage.Source = _article.ImageUrl;
                            }
                            break;

                        case ActionSheetActions.NewPhoto:
                            {
                                try
                                {
                                    // When the camera is unavailable or capture is unsupported,
                                    // nothing happens and no message is shown.
                                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                                    {
                                        // The GUID name keeps each capture unique, and the same
                                        // name is sent with the upload.
                                        var mediaOptions = new StoreCameraMediaOptions
                                        {
                                            Directory = "M1",
                                            Name = $"{Guid.NewGuid()}.jpg",
                                            DefaultCamera = CameraDevice.Rear,
                                        };

                                        var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                                        if (file != null)
                                        {
                                            UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                                            // The file is copied into memory and its own stream is
                                            // disposed before uploading, so the upload reads only
                                            // from the MemoryStream.
                                            using (var photoStream = new MemoryStream())
                                            {
                                                using (var fileStream = file.GetStream())
                                                {
                                                    await fileStream.CopyToAsync(photoStream);
                                                }
                                                // Rewinds after the copy; left at the end, the
                                                // upload would read zero bytes.
                                                photoStream.Position = 0;

                                                // Awaited inside the using block, so the
                                                // MemoryStream stays open until the upload finishes.
                                                var target = await App.DataService.UploadImage(mediaOptions.Name, false, photoStream);

                                                UserDialogs.Instance.HideLoading();

                                                if (target != null)
                                                {
                                                    // Both URLs come from the upload result, and the
                                                    // page shows the IconUrl one.
                                                    _article.ImageUrl = target.TargetUrl;
                                                    _article.IconUrl = target.IconUrl;

                                                    _mainImage.Source = _article.IconUrl;
                                                }
                                                else
                                                {
                                                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // This inner catch only reports and hides the loading
                                    // dialog; no error is shown.
                                    UserDialogs.Instance.HideLoading();

                                    var attributes = new Dictionary<string, string>
                                    {
                                        {"Class", "ArticleEditMainPropertiesPage"},
                                        {"Method", "MainImageTapped"},
                                        {"Parameter", "Nova fotografija"}
                                    };

                                    Insights.Report(ex, attributes, Insights.Severity.Warning);
                                }
                            }
                            break;

                        case ActionSheetActions.ChooseFromGallery:
                            {
                                try
                                {
                                    // Without pick support, nothing happens and no message is
                                    // shown.
                                    if (CrossMedia.Current.IsPickPhotoSupported)
                                    {
                                        var file = await CrossMedia.Current.PickPhotoAsync();

                                        if (file != null)
                                        {
                                            UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                                            // Keeps only the last path segment, for example
                                            // ".../Pictures/IMG_01.jpg" becomes "IMG_01.jpg". This
                                            // name, not a GUID, is sent with the upload, so two
                                            // picks of the same file upload under one name.
                                            string filename = Path.GetFileName(file.Path);

                                            using (var photoStream = new MemoryStream())
                                            {
                                                using (var fileStream = file.GetStream())
                                                {
                                                    await fileStream.CopyToAsync(photoStream);
                                                }
                                                // Rewound for the same reason as in the camera
                                                // branch.
                                                photoStream.Position = 0;

                                                var target = await App.DataService.UploadImage(filename, false, photoStream);

                                                UserDialogs.Instance.HideLoading();

                                                if (target != null)
                                                {
                                                    _article.ImageUrl = target.TargetUrl;
                                                    _article.IconUrl = target.IconUrl;

                                                    _mainImage.Source = _article.IconUrl;
                                                }
                                                else
                                                {
                                                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // As in the camera branch, hides the loading dialog and
                                    // reports without telling the user.
                                    UserDialogs.Instance.HideLoading();

                                    // The Parameter entry tells the two inner reports apart by
                                    // branch.
                                    var attributes = new Dictionary<string, string>
                                    {
                                        {"Class", "ArticleEditMainPropertiesPage"},
                                        {"Method", "MainImageTapped"},
                                        {"Parameter", "Odaberi iz galerije"}
                                    };

                                    Insights.Report(ex, attributes, Insights.Severity.Warning);
                                }
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the two inner try blocks, such as in the action
                // sheet or the RemovePhoto branch.
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);

                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ArticleEditMainPropertiesPage"},
                    {"Method", "MainImageTapped"}
                };

                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        #endregion
    }
}
