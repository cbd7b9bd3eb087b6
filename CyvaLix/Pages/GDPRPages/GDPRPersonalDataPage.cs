/*
 * Builds a page for one GDPR data-processing purpose. It shows a header list, the group and
 * purpose text, a valid-until line, a list of personal data and a bar of status icons. The
 * constructor picks each icon from nullable flags on the passed Item's gdprUserItem and packs the
 * chosen icons left to right in a six-column grid. It lays a transparent tap box over each icon.
 * Consent, erase and limitation taps first change the flag through App.DataService, then update
 * the local object and send an "ItemSelected" message of type GDPRPurposeSelected; info and
 * complaint taps only send a message. OnAppearing attaches the lists to the data service's
 * collections and drops an older instance of this page from the navigation stack, and
 * OnDisappearing detaches them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Services;
using CyvaLix.Views;
using Xamarin;
using Xamarin.Forms;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRPersonalDataPage : ContentPage
    {
        private GDPRUser gu = new GDPRUser();
        /// <summary>
        /// _listView holds the personal-data rows and _listViewHead the header row. Their
        /// ItemsSource is set in OnAppearing and cleared in OnDisappearing, so they show data only
        /// while the page is visible.
        /// </summary>
        ListView _listView;
        ListView _listViewHead;

        /// <summary>
        /// Reads _item.gdprUserItem and the GDPRUser nested inside it throughout. A null at either
        /// level throws, the catch at the end reports it, and the page is left without content.
        /// </summary>
        public GDPRPersonalDataPage(Item _item)
        {
            try
            {
                Title = AppResources.GDPRPersonalDataTitle;
                // Device.OnPlatform takes its values in the order iOS, Android, Windows Phone.
                // Only iOS gets the tab icon; the other platforms get an empty string.
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                // HasUnevenRows lets each cell size itself. The binding context is the shared data
                // service, but the items themselves arrive only when OnAppearing sets ItemsSource.
                _listViewHead = new ListView() { ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)), BindingContext = App.DataService, HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.Default };
                _listView = new ListView() { ItemTemplate = new DataTemplate(typeof(GDPRPesrsonalDataCell)), BindingContext = App.DataService, HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.Default };

                Grid layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.20, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.48, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.10, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Zero margin, padding and spacing make the row shares cover the whole page with
                // no gaps. The gray bands in rows 3, 4 and 6 therefore meet their neighbours edge
                // to edge.
                layout.Margin = new Thickness(0, 0, 0, 0);
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.RowSpacing = 0;
                layout.ColumnSpacing = 0;

                // Each of these sixteen URLs is the Source of exactly one CachedImage below. They
                // are fetched remotely by FFImageLoading, not read from app resources.
                var infoSlika = @"https://assets.example/ControlPanel/images/icon_info.gif";
                var zakonSlika = @"https://assets.example/ControlPanel/images/icon_law.gif";
                var NezakonSlika = @"https://assets.example/ControlPanel/images/icon_no_law.gif";
                var privolaSlika = @"https://assets.example/upload/app/icons/icon_ok.gif";
                var sivPrivolaSlika = @"https://assets.example/upload/app/icons/icon_ok_sivi.gif";
                var stopSlika = @"https://assets.example/ControlPanel/images/icon_stop.png";
                var ogranicenSlika = @"https://assets.example/upload/app/icons/icon_paznja.gif";
                var sivOgranicenSlika = @"https://assets.example/upload/app/icons/icon_paznja_zuti.gif";
                var nemaPrigovoraSlika = @"https://assets.example/ControlPanel/images/icon_zalba.gif";
                var poslanPrigovorSlika = @"https://assets.example/ControlPanel/images/icon_zalba_zeleni.gif";
                var prihvacenPrigovorSlika = @"https://assets.example/ControlPanel/images/icon_zalba_zuti.gif";
                var NemaErase = @"https://assets.example/upload/app/icons/icon_data_erase.gif";
                var prihvacenErase = @"https://assets.example/upload/app/icons/icon_data_erase_zeleni.gif";
                var sivErase = @"https://assets.example/upload/app/icons/icon_data_erase_zuti.gif";
                var signatureSlika = @"https://assets.example/ControlPanel/images/icon_ePotpis_zeleni.gif";
                var sivaSignatureSlika = @"https://assets.example/ControlPanel/images/icon_ePotpis_sivi.gif";

                // These are the six icon slots, in display order info, law, consent, complaint,
                // erase, limitation. Each starts as a fresh non-null image, and setting a slot to
                // null later is the only way an icon is left out. Any slot still non-null is
                // replaced with one of the real images further down.
                CachedImage isOgranicenje = new CachedImage(), isPrivola = new CachedImage(), isErase = new CachedImage(), isInfo = new CachedImage(), isLaw = new CachedImage(), isPrigovor = new CachedImage();

                // Defaults for the valid-until line: black text and empty content. Both are
                // overwritten by the date check below.
                Color useGDPRDatesColor = Color.Black;
                String useGDPRDates = "";
                Color groupTextColor = Color.DarkGray;

                // All sixteen CachedImage instances share these settings and differ only in
                // Source. Each requests 80x80, decodes downsampled to that size in
                // device-independent units, and retries a failed load up to 10 times 250 ms apart.
                // Separate instances are needed because a view can have only one parent, and only
                // the ones chosen for a slot are ever added to the grid.
                CachedImage thumbImageErase = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = NemaErase,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageEraseYes = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = prihvacenErase,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageEraseGray = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = sivErase,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageSign = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = signatureSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageSignGray = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = sivaSignatureSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageInfo = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = infoSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageInfoNotLaw = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = NezakonSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageInfoLaw = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = zakonSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImagePrivolaYes = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = privolaSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImagePrivolaYesGray = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = sivPrivolaSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageN = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = stopSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageOgranicen = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = ogranicenSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageOgranicenGray = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = sivOgranicenSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageCompalinDefault = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = nemaPrigovoraSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageComplain = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = poslanPrigovorSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                CachedImage thumbImageComplainAnswear = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    Source = prihvacenPrigovorSlika,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2)
                };

                // Light gray boxes with very large size requests act as background bands. Each is
                // added to its grid cell before that cell's content so it is drawn underneath.
                // isInfoBox backs the icon bar, isLawBox the "my data" title and isPrivolaBox the
                // valid-until line.
                BoxView isInfoBox = new BoxView { Color = Color.LightGray, WidthRequest = 6000, HeightRequest = 6000, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.CenterAndExpand };
                BoxView isLawBox = new BoxView { Color = Color.LightGray, WidthRequest = 6000, HeightRequest = 6000, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.CenterAndExpand };
                BoxView isPrivolaBox = new BoxView { Color = Color.LightGray, WidthRequest = 6000, HeightRequest = 6000, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 0), VerticalOptions = LayoutOptions.CenterAndExpand };

                Label groupLabel = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = groupTextColor
                };

                // If NAME_OF_GROUP is null, string concatenation treats it as empty, and only the
                // resource prefix is shown.
                groupLabel.Text = AppResources.GDPRDataGroup + _item.gdprUserItem.NAME_OF_GROUP;

                ThreeLinesLabel isResonForDataUseLabel = new ThreeLinesLabel
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = groupTextColor
                };

                // The purpose text uses the same prefix-plus-value pattern; a null PURPOSE leaves
                // just the GDPRPurpose prefix.
                isResonForDataUseLabel.Text = AppResources.GDPRPurpose + _item.gdprUserItem.PURPOSE;

                Label myDataText = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = AppResources.GDPRMyData,
                    TextColor = Color.Black
                };

                // A missing date shows the GDPRUseTillUndefined text in black. A present date is
                // checked against the current time first and turns red once it lies in the past.
                if (_item.gdprUserItem.VALID_UNTIL_DATE != null)
                {
                    useGDPRDates = _item.gdprUserItem.VALID_UNTIL_DATE.ToString();
                    DateTimeOffset? validUntil = _item.gdprUserItem.VALID_UNTIL_DATE;
                    // DateTime.Now converts implicitly to a DateTimeOffset with the local offset.
                    // The comparison is therefore between instants, whatever offset the stored
                    // date carries.
                    DateTimeOffset now = DateTime.Now;
                    if (validUntil < now)
                    {
                        useGDPRDatesColor = Color.Red;
                    }
                    // The culture-formatted date string is split on dots. With three or more
                    // pieces only the first three are kept, so text shaped like "d.M.yyyy. h:mm:ss
                    // +offset" becomes "d.M.yyyy" and the time and offset are dropped. With fewer
                    // than two dots the whole string is shown after the prefix.
                    var array = useGDPRDates.Split('.');
                    if (array.Length > 2)
                    {
                        useGDPRDates = AppResources.GDPRUseTill + array[0] + "." + array[1] + "." + array[2];
                    }
                    else
                    {
                        useGDPRDates = AppResources.GDPRUseTill + useGDPRDates;
                    }
                }
                else
                {
                    useGDPRDates = AppResources.GDPRUseTillUndefined;
                }

                Label useGDPRDaesText = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = useGDPRDates,
                    TextColor = useGDPRDatesColor
                };

                // Rows are filled top to bottom: header list, group, purpose, title, valid-until
                // line and personal-data list. The icon bar goes into row 6 at the end of the
                // constructor.
                layout.Children.Add(_listViewHead, 0, 0);
                layout.Children.Add(groupLabel, 0, 1);
                layout.Children.Add(isResonForDataUseLabel, 0, 2);
                // Each gray box is added before the label in the same cell, so the label draws on
                // top of the band. Reversing the order would hide the text.
                layout.Children.Add(isLawBox, 0, 3);
                layout.Children.Add(myDataText, 0, 3);
                layout.Children.Add(isPrivolaBox, 0, 4);
                layout.Children.Add(useGDPRDaesText, 0, 4);
                layout.Children.Add(_listView, 0, 5);

                // There is one column per possible icon, and the weights add up to 1.00. When
                // fewer than six icons are shown, the trailing columns stay empty instead of the
                // icons spreading out.
                Grid iconGrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(0.16, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.17, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.17, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.17, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.17, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.16, GridUnitType.Star) }
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // A tap box is made for each of the six actions even when its icon will not be
                // shown; boxes for dropped slots are never added. Every box carries _item so its
                // handler can recover the purpose it belongs to.
                BoxView infoTapBox = CreateTapBox(IsInfoTapGestureRecognizer_Tapped, _item);
                BoxView lawTapBox = CreateTapBox(IsLawTapGestureRecognizer_Tapped, _item);
                BoxView privolaTapBox = CreateTapBox(IsPrivolaTapGestureRecognizer_Tapped, _item);
                BoxView eraseTapBox = CreateTapBox(IsEraseTapGestureRecognizer_Tapped, _item);
                BoxView ogranicenjeTapBox = CreateTapBox(IsOgranjicenjeTapGestureRecognizer_Tapped, _item);
                BoxView prigovorTapBox = CreateTapBox(IsPrigovorTapGestureRecognizer_Tapped, _item);

                isInfo = thumbImageInfo;

                // Comparing with == true makes a null DRIVEN_BY_LAW behave like false, which
                // selects the "not by law" image. The same pattern applies to every nullable flag
                // below.
                if (_item.gdprUserItem.DRIVEN_BY_LAW == true)
                {
                    isLaw = thumbImageInfoLaw;
                }
                else
                {
                    isLaw = thumbImageInfoNotLaw;
                }

                // With CONSENT true, the erase slot is dropped. The consent icon is then the gray
                // consent image for purposes driven by law, a signature image for
                // electronic-signature purposes (colored once ELECTRONIC_SIGNATURE_DONE is true,
                // gray before that), or else the plain consent image. With CONSENT not true, an
                // electronic-signature purpose shows the gray signature image, and any other
                // purpose shows the stop image and drops the limitation slot.
                if (_item.gdprUserItem.CONSENT == true)
                {
                    isErase = null;
                    if (_item.gdprUserItem.DRIVEN_BY_LAW == true)
                    {
                        isPrivola = thumbImagePrivolaYesGray;
                    }
                    else if (_item.gdprUserItem.ELECTRONIC_SIGNATURE == true)
                    {
                        if (_item.gdprUserItem.ELECTRONIC_SIGNATURE_DONE == true)
                        {
                            isPrivola = thumbImageSign;
                        }
                        else
                        {
                            isPrivola = thumbImageSignGray;
                        }
                    }
                    else
                    {
                        isPrivola = thumbImagePrivolaYes;
                    }
                }
                else
                {
                    if (_item.gdprUserItem.ELECTRONIC_SIGNATURE == true)
                    {
                        isPrivola = thumbImageSignGray;
                    }
                    else
                    {
                        isPrivola = thumbImageN;
                        isOgranicenje = null;
                    }
                }

                // Complaint counts are read from the GDPRUser nested inside gdprUserItem. Null
                // counts are written back as 0 on that object, so the comparisons below and any
                // later reader of it see numbers.
                GDPRUser complaintsUser = _item.gdprUserItem.gdprUserItem;
                if (complaintsUser.NUMBER_OF_COMPLAINTS_PER_CONSENT == null)
                {
                    complaintsUser.NUMBER_OF_COMPLAINTS_PER_CONSENT = 0;
                }
                if (complaintsUser.NUMBER_OF_ANSWERS_PER_CONSENT == null)
                {
                    complaintsUser.NUMBER_OF_ANSWERS_PER_CONSENT = 0;
                }

                // Worked cases: 0 complaints and 0 answers give the default image. 3 complaints
                // with 1 answer give the ComplainAnswear image, because complaints exceed answers.
                // 2 and 2, or 1 and 3, give the Complain image.
                if (complaintsUser.NUMBER_OF_COMPLAINTS_PER_CONSENT == 0 && complaintsUser.NUMBER_OF_ANSWERS_PER_CONSENT == 0)
                {
                    isPrigovor = thumbImageCompalinDefault;
                }
                else
                {
                    isPrigovor = thumbImageComplain;
                    if (complaintsUser.NUMBER_OF_COMPLAINTS_PER_CONSENT > complaintsUser.NUMBER_OF_ANSWERS_PER_CONSENT)
                    {
                        isPrigovor = thumbImageComplainAnswear;
                    }
                }

                // Runs only when consent did not drop the erase slot. ERASE_CONFIRMED is checked
                // last, so it overrides the request state. For example, REQUEST_FOR_ERASE true
                // with ERASE_CONFIRMED true shows the EraseYes image, not the gray one.
                if (isErase != null)
                {
                    if (_item.gdprUserItem.REQUEST_FOR_ERASE == true)
                    {
                        isErase = thumbImageEraseGray;
                    }
                    else
                    {
                        isErase = thumbImageErase;
                    }
                    if (_item.gdprUserItem.ERASE_CONFIRMED == true)
                    {
                        isErase = thumbImageEraseYes;
                    }
                }

                // Runs only when the limitation slot was not dropped. LIMIT_PROCESING true selects
                // the gray variant, and false or null selects the plain one.
                if (isOgranicenje != null)
                {
                    if (_item.gdprUserItem.LIMIT_PROCESING == true)
                    {
                        isOgranicenje = thumbImageOgranicenGray;
                    }
                    else
                    {
                        isOgranicenje = thumbImageOgranicen;
                    }
                }

                // For each slot present, the image and its tap box share a column. The tap box is
                // added second so it lies on top and receives the tap. The post-increment in the
                // second Add gives both the same column before it advances, so shown icons pack
                // left with no gaps. CONSENT true yields info 0, law 1, consent 2, complaint 3,
                // limitation 4. CONSENT false without signature puts erase at 4 and has no
                // limitation. CONSENT false with signature fills all six columns.
                int column = 0;
                if (isInfo != null)
                {
                    iconGrid.Children.Add(isInfo, column, 0);
                    iconGrid.Children.Add(infoTapBox, column++, 0);
                }
                if (isLaw != null)
                {
                    iconGrid.Children.Add(isLaw, column, 0);
                    iconGrid.Children.Add(lawTapBox, column++, 0);
                }
                if (isPrivola != null)
                {
                    iconGrid.Children.Add(isPrivola, column, 0);
                    iconGrid.Children.Add(privolaTapBox, column++, 0);
                }
                if (isPrigovor != null)
                {
                    iconGrid.Children.Add(isPrigovor, column, 0);
                    iconGrid.Children.Add(prigovorTapBox, column++, 0);
                }
                if (isErase != null)
                {
                    iconGrid.Children.Add(isErase, column, 0);
                    iconGrid.Children.Add(eraseTapBox, column++, 0);
                }
                if (isOgranicenje != null)
                {
                    iconGrid.Children.Add(isOgranicenje, column, 0);
                    iconGrid.Children.Add(ogranicenjeTapBox, column++, 0);
                }

                // The gray band goes in before the icon grid in the same row so the icons draw
                // over it.
                layout.Children.Add(isInfoBox, 0, 6);
                layout.Children.Add(iconGrid, 0, 6);
                // Content is assigned as the last step. If anything above throws, the page keeps
                // no content at all.
                Content = layout;

            }
            catch (Exception ex)
            {
                // The exception is reported to Xamarin Insights as a warning, tagged with class
                // and method names, and not rethrown. The constructor still returns the page to
                // its caller.
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "GDPRPersonalDataPage");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Subscribes the given handler to a new tap recognizer on a transparent box with a very
        /// large size request that fills its cell. The box's binding context is set to item. The
        /// handlers find that Item again through the box's first gesture recognizer, which is the
        /// one added here, since the recognizer takes its binding context from the box.
        /// </summary>
        BoxView CreateTapBox(EventHandler tapped, Item item)
        {
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += tapped;
            BoxView box = new BoxView
            {
                WidthRequest = 6000,
                HeightRequest = 6000,
                BackgroundColor = Color.Transparent,
                Color = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            box.GestureRecognizers.Add(recognizer);
            box.BindingContext = item;
            return box;
        }

        /// <summary>
        /// Sends only a GDPRInfoSelected message for the tapped purpose; nothing is sent to the
        /// server.
        /// </summary>
        void IsInfoTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Assumes the sender is a box made by CreateTapBox. Any other sender, or a context
                // that is not an Item, fails the cast or the property access, and the catch
                // reports it.
                var recognizer = (TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0];
                var item = recognizer.BindingContext as Item;
                // A new Item carries the same GDPRUser object. The ItemType tells the
                // "ItemSelected" listener which view to open.
                var sendItem = new Item { ItemType = ItemType.GDPRInfoSelected, gdprUserItem = item.gdprUserItem };
                MessagingCenter.Send(sendItem, "ItemSelected");
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "IsStatisticTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The law icon's tap box is wired to this handler, which has an empty body, so tapping
        /// that icon has no effect.
        /// </summary>
        void IsLawTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {}

        /// <summary>
        /// Toggles consent for the tapped purpose on the server and then on the local GDPRUser
        /// object, which is shared with the rest of the app.
        /// </summary>
        async void IsPrivolaTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var recognizer = (TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0];
                var item = recognizer.BindingContext as Item;


                // Purposes driven by law show the gray consent icon and cannot be toggled. The tap
                // returns before any server call.
                if (item.gdprUserItem.DRIVEN_BY_LAW == true)
                {
                    return;
                }

                GDPRUser _GDPRUserItem = item.gdprUserItem;
                // _currentConsent ends up holding the current value as a plain true or false, with
                // null counted as false. Negating it gives the new value: true becomes false, and
                // false or null becomes true.
                Boolean? _currentConsent = false;
                if (_GDPRUserItem.CONSENT == true)
                {
                    _currentConsent = true;
                }
                // The toggle is written to the local object only after the server has taken it;
                // a failed call shows the error and leaves CONSENT as it was. The cast to int
                // throws if ID_CONSENTS_PER_PURPOSE is null, which the catch reports.
                if (!await App.DataService.SetGDPRConsentData((int)_GDPRUserItem.ID_CONSENTS_PER_PURPOSE, !_currentConsent))
                {
                    await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                    return;
                }
                _GDPRUserItem.CONSENT = !_currentConsent;

                // Sending GDPRPurposeSelected with the changed object lets whatever listens on
                // "ItemSelected" rebuild the screen. The icons on this page are chosen only in the
                // constructor, so they never change on their own.
                var sendItem = new Item { ItemType = ItemType.GDPRPurposeSelected, gdprUserItem = _GDPRUserItem };
                MessagingCenter.Send(sendItem, "ItemSelected");

            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "IsPrivolaTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Toggles the erase request for the tapped purpose. Its icon is placed only when CONSENT
        /// is not true, so in practice it runs only for purposes without consent. ERASE_CONFIRMED
        /// is never changed here.
        /// </summary>
        async void IsEraseTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var recognizer = (TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0];
                var item = recognizer.BindingContext as Item;


                GDPRUser _GDPRUserItem = item.gdprUserItem;
                // A null REQUEST_FOR_ERASE is treated as false, so the first tap on an unset flag
                // sends true.
                Boolean? _eraseRequest = false;
                if (_GDPRUserItem.REQUEST_FOR_ERASE == true)
                {
                    _eraseRequest = true;
                }
                // This uses the same pattern as consent: the server is told first, and the local
                // flag flips only when it has taken the change.
                if (!await App.DataService.SetGDPREraseData((int)_GDPRUserItem.ID_CONSENTS_PER_PURPOSE, !_eraseRequest))
                {
                    await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                    return;
                }
                _GDPRUserItem.REQUEST_FOR_ERASE = !_eraseRequest;

                var sendItem = new Item { ItemType = ItemType.GDPRPurposeSelected, gdprUserItem = _GDPRUserItem };
                MessagingCenter.Send(sendItem, "ItemSelected");

            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "IsEraseTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Toggles processing limitation for the tapped purpose. Its icon is placed only when
        /// CONSENT is true or the purpose needs an electronic signature, so the handler is
        /// reachable only in those cases.
        /// </summary>
        async void IsOgranjicenjeTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var recognizer = (TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0];
                var item = recognizer.BindingContext as Item;


                GDPRUser _GDPRUserItem = item.gdprUserItem;
                Boolean? _limitationConsent = false;
                if (_GDPRUserItem.LIMIT_PROCESING == true)
                {
                    _limitationConsent = true;
                }
                // LIMIT_PROCESING is flipped locally once SetGDPRLimitationData has succeeded. A
                // null flag is treated as false, so the first tap sets it to true.
                if (!await App.DataService.SetGDPRLimitationData((int)_GDPRUserItem.ID_CONSENTS_PER_PURPOSE, !_limitationConsent))
                {
                    await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                    return;
                }
                _GDPRUserItem.LIMIT_PROCESING = !_limitationConsent;

                var sendItem = new Item { ItemType = ItemType.GDPRPurposeSelected, gdprUserItem = _GDPRUserItem };
                MessagingCenter.Send(sendItem, "ItemSelected");

            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "IsOgranjicenjeTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        void IsPrigovorTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {

                // Follows the same recovery pattern as the other handlers: the Item comes from the
                // recognizer's binding context, set by CreateTapBox.
                var recognizer = (TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0];
                var gdprItem = recognizer.BindingContext as Item;
                GDPRUser _gdpr = gdprItem.gdprUserItem;
                // The GDPRComplaintSelected type routes the listener to the complaints view for this
                // purpose. Nothing changes on the server here.
                var sendItem = new Item { ItemType = ItemType.GDPRComplaintSelected, gdprUserItem = _gdpr };
                MessagingCenter.Send(sendItem, "ItemSelected");
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "IsPrigovorTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Overwrites SelectedItem with -1 after every selection in the personal-data list. The
        /// handler does nothing else, so choosing a row starts no action.
        /// </summary>
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        { 
            var listView = (ListView)sender;
            listView.SelectedItem = -1;

        }

        /// <summary>
        /// Runs every time the page is shown, which is why OnDisappearing undoes each step.
        /// ItemsSource is taken fresh from the data service's collections on each appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.ItemsSource = App.DataService.GDPRUserPersonalData;
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;
                Page existing = Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(GDPRPersonalDataPage)));     //Trazi PersonalData page. Ako vec postoji, brise stari

                // FirstOrDefault walks the stack from the root, so it finds the oldest instance of
                // this page type. For a stack of [main, older GDPR page, this page], the older one
                // is removed. When this page is the only instance, existing equals this and
                // nothing is removed. With several older instances, only one is removed per
                // appearance.
                if (existing != null && existing != this)
                {
                    Navigation.RemovePage(existing);
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "OnAppearing");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Unsubscribes the ItemSelected handler that OnAppearing subscribed, so a page shown again
        /// does not run it twice per selection. Clearing both ItemsSource values detaches the lists
        /// from the shared data-service collections while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                _listView.ItemsSource = null;
                _listViewHead.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPersonalDataPage");
                attributes.Add("Method", "OnDisappearing");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }
    }
}
