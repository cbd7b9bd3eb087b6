/*
 * Builds a page for editing the current user's profile. It has a coloured header with the username
 * and a circular photo, a title strip, and six labelled fields filled from
 * App.DataService.CurrentUserProfile. Leaving the username or email field asks the data service
 * whether the value is available, then marks the field with a message and an icon. Tapping the
 * photo button opens an action sheet that can clear the photo or upload a new one from the camera
 * or gallery; the returned URL becomes the image source. The save toolbar item reads every field,
 * plus the URL held by the image view, into a new UserProfile, sends it with UpdateUserProfile and
 * closes the page on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using CyvaLix.Views;
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using System.Threading.Tasks;

namespace CyvaLix.Pages.UserPages
{
	/// <summary>
	/// The page keeps no separate copy of the edited values, so the save handler reads them
	/// straight from the controls held in the fields below.
	/// </summary>
	public class UserProfileEditPage : ContentPage
	{
       

        /// <summary>
        /// The field views are kept so the focus handlers can write status text and icons into them
        /// and the save handler can read their Detail controls.
        /// </summary>
        EntryWithTitleLabelAndBottomLine _usernameView;
        EntryWithTitleLabelAndBottomLine _firstNameView;
        EntryWithTitleLabelAndBottomLine _lastNameView;
        EntryWithTitleLabelAndBottomLine _emailView;
        PickerWithTitleLabelAndBottomLine _genderView;
        EntryWithTitleLabelAndBottomLine _yearOfBirthView;
        Color _themingColor;
        /// <summary>
        /// The Source of this view also holds the pending photo value: the photo actions replace
        /// it, and SaveToolbarItemClicked turns it back into the URL it saves.
        /// </summary>
        CachedImage _profileImage;
        /// <summary>
        /// This snapshot is read once, in the constructor. Besides filling the fields, it is the
        /// reference that decides whether the username or email has been changed.
        /// </summary>
        UserProfile _userProfile;
        /// <summary>
        /// Builds the whole view tree in one pass. The main grid stacks the header, the title strip
        /// and the field grid, and a ScrollView wraps it because the fixed rows add up to 176 + 33
        /// + 375 = 584 units.
        /// </summary>
        public UserProfileEditPage(Item item)
		{
            _userProfile = App.DataService.CurrentUserProfile;

            Title = CyvaLix.Resources.AppResources.UserProfileEditPageTitle;
            BackgroundColor = Color.White;
            // An empty or whitespace MainColor falls back to black, which stays readable on the
            // white page. Otherwise it must be a hex string that Color.FromHex accepts. The same
            // colour fills the header and the field titles.
            _themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);            
            // The toolbar item runs SaveToolbarItemClicked when activated; its title and icon come
            // from resources.
            ToolbarItems.Add(new ToolbarItem(
                CyvaLix.Resources.AppResources.UserProfileEditPageSaveButtonTitle, "checked.png",
                        SaveToolbarItemClicked,
                        ToolbarItemOrder.Primary));

			
            // Row 0 is the 176-unit header, row 1 the 33-unit title strip, and row 2 is star-sized
            // for the field grid, whose own rows total 375 units.
            var mainLayout = new Grid()
            {
                RowSpacing = 0, 
                RowDefinitions = new RowDefinitionCollection()
                                 {
                                     //prfile part grid
                                     new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(176)
                                     },
                                     //User profile info title grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(33),
                                     },
                                     
                                     
                                    //profile info grids
                                   new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(1, GridUnitType.Star)
                                     },
                                     
                                 }
            };

            //profile part grid
            var profilePartGrid = new Grid () {
                
                BackgroundColor = _themingColor,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection () {


                    new RowDefinition () {
                        // The 176-unit header has 24 + 95 = 119 fixed units, which leaves 57 for
                        // the three star rows. Their weights 8, 18 and 31 also sum to 57, so they
                        // come out at exactly 8, 18 and 31 units.
                        Height = new GridLength (8, GridUnitType.Star),

                    },
                    //username label
                    new RowDefinition () {
                        Height = new GridLength (24),

                    },
                    //profile image spacer
                    new RowDefinition () {
                        Height = new GridLength (18, GridUnitType.Star),


                    },
                    //profile image 
                    new RowDefinition () {
                        Height = new GridLength (95),
                    },
                    new RowDefinition () {
                        Height = new GridLength (31, GridUnitType.Star),

                    },
                }
            };

                //username of the user
                var usernameLabel = new Label()
                {
                    Text = _userProfile.Username,
                    TextColor  = Color.White,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand, 
                    VerticalTextAlignment = TextAlignment.Center,
                };
                //Add username to the profile part
                profilePartGrid.Children.Add (usernameLabel, 0, 1);

                //place holder image for the profile image
                var placeHolderImage = new CachedImage () {
                    HeightRequest = 95,
                    WidthRequest = 95,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    DownsampleUseDipUnits = true,
                    Source = "oval95.png",                    
                    
                };
                // The placeholder circle, the photo and the add button all share row 3. Grid draws
                // later children over earlier ones, so the photo at 0.7 opacity lies over the
                // placeholder and the button sits on top, where it takes the taps.
                profilePartGrid.Children.Add (placeHolderImage, 0, 3);

                //profile image
                _profileImage = new CachedImage () {
                    HeightRequest = 95,
                    WidthRequest = 95,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true,
                    DownsampleUseDipUnits = true,
                    Source = _userProfile.ProfileImageUrl,
                    TransformPlaceholders = true,                    
                    Opacity = 0.7,
                                        
                };
                // CircleTransformation crops the loaded photo to a circle. Because
                // TransformPlaceholders is set, FFImageLoading applies it to placeholder images as
                // well.
                _profileImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation());

                //add profile image to the profile part
                profilePartGrid.Children.Add (_profileImage, 0, 3);

            // This image acts as the photo button: a single-tap recognizer runs
            // ChangeProfileImageClicked, which offers the camera, gallery and remove actions.
            var addPhotoButton = new CachedImage()
            {
                HeightRequest = 31,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "image_add_button.png",
                GestureRecognizers = {

                            new TapGestureRecognizer()
                            {
                                NumberOfTapsRequired = 1,
                               
                                Command = new Command(ChangeProfileImageClicked)
                            }

                        },

            };

            profilePartGrid.Children.Add(addPhotoButton, 0, 3);


            mainLayout.Children.Add(profilePartGrid, 0, 0);


	        // The title strip and the field grid use the same 30:290 column split, so the label
	        // and the fields start at the same indent. On a 320-unit-wide screen the left column
	        // is 30 units.
	        var titleGrid = new Grid () {
	                                   
	                BackgroundColor = Color.FromHex("#f9f9f9"),
	                ColumnSpacing = 0,
	                ColumnDefinitions = new ColumnDefinitionCollection () {
	                new ColumnDefinition ()
	                                 {

	                                     Width = new GridLength (30, GridUnitType.Star)
	    },

	    new ColumnDefinition () {

	        Width = new GridLength (290, GridUnitType.Star)
	    },

	 }
	                    };

	    var yourInfoLabel = new Label () {
	        Text = CyvaLix.Resources.AppResources.UserProfilePagesUserInformationLabel,
	        TextColor = Color.FromHex ("#3c3c3c"),
	        FontSize = 14,
	        VerticalOptions = LayoutOptions.FillAndExpand,
	        HorizontalOptions = LayoutOptions.FillAndExpand,
	        VerticalTextAlignment = TextAlignment.Center,
	        HorizontalTextAlignment = TextAlignment.Start
	                                                };

	    titleGrid.Children.Add (yourInfoLabel, 1, 0);
            mainLayout.Children.Add(titleGrid, 0, 1);


            // Each field takes a 38-unit row at index 1, 3, 5, 7, 9 or 11. A spacer row comes
            // before each field (15 units for the first, 22 for the others), and a 22-unit spacer
            // closes the grid: 15 + 38 + 5 × (22 + 38) + 22 = 375 units.
            var profileInfoGrid = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection()
                                 {
                                     //UserName grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(15)
                                     },
                                     new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(38)
                                     },
                                     //First Name grid
                                     new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(22)
                                     },
                                     new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(38)
                                     },
                                     //Last Name grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(22)
                                     },
                                     new RowDefinition()
                                     {
                                          
                                         Height = new GridLength(38)
                                     },
                                     //E-Mail grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(22)
                                     },
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(38)
                                     },
                                     //Gender grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(22)
                                     },
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(38)
                                     },
                                     //Year of Birth grid
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(22)
                                     },
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(38)
                                     },
                                     //bottom spacer
                                     new RowDefinition()
                                     {                                          
                                         Height = new GridLength(22)
                                     },

                                 },
            ColumnSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection()
                 {
                     
                     new ColumnDefinition()
                 {
                     
                     Width = new GridLength(30, GridUnitType.Star)
                 },

                 new ColumnDefinition()
                 {

                     Width = new GridLength(290, GridUnitType.Star)
                 },
                 
                 }
            
            
            };

            //user profile views
            _usernameView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfileEditPageUsernameTitle, 
                          TextColor  = _themingColor
                        },
                Detail = { Text = _userProfile.Username },  
                              
            }    ;
            // Username availability is checked each time the entry loses focus. The first-name,
            // last-name and year fields have no such handler.
            _usernameView.Detail.Unfocused += Username_Completed;

            // Fields go into column 1, so column 0 stays an empty gutter that lines up with the
            // title strip.
            profileInfoGrid.Children.Add(_usernameView, 1, 1);
            _firstNameView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfilePagesFirstNameTitle, 
                          TextColor  = _themingColor
                        },
                Detail = { Text = _userProfile.FirstName }  
            };

            profileInfoGrid.Children.Add(_firstNameView, 1, 3);
            _lastNameView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfilePagesLastNameTitle, 
                          TextColor  = _themingColor
                        },
                Detail = { Text =  _userProfile.LastName }  
            };

            profileInfoGrid.Children.Add(_lastNameView, 1, 5);
            _emailView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfilePagesEMailAddressTitle, 
                          TextColor  = _themingColor
                        },
                Detail = { Text =  _userProfile.Email } , 
                                
            };
            // The email is checked the same way when focus leaves the entry. The result only
            // changes the view's status text and icon.
            _emailView.Detail.Unfocused += Email_Completed;

            profileInfoGrid.Children.Add(_emailView, 1, 7);
            _genderView = new PickerWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfilePagesGenderTitle, 
                          TextColor  = _themingColor
                        }

            };
            // The picker lists the keys of App.Genders in enumeration order, and the stored Gender
            // is used directly as an index. The round trip therefore holds only while each key's
            // position matches the enum's numeric value: Gender value 1 selects the second key,
            // and on save SelectedIndex 1 is cast back to value 1.
            foreach (var gender in App.Genders.Keys)
            {
                _genderView.Detail.Items.Add(gender);
            }
            //default selection for the gender.
            _genderView.Detail.SelectedIndex = (int)_userProfile.Gender;

            profileInfoGrid.Children.Add(_genderView, 1, 9);
            // The year is shown through ToString and read back on save with int.TryParse. The
            // numeric keyboard does not guarantee parseable text, and anything TryParse rejects is
            // saved as 0.
            _yearOfBirthView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = CyvaLix.Resources.AppResources.UserProfilePagesYearOfBirthTitle, 
                          TextColor  =  _themingColor
                      },
                Detail = {Text = _userProfile.YearOfBirth.ToString(), Keyboard = Keyboard.Numeric }
            };

            profileInfoGrid.Children.Add(_yearOfBirthView, 1, 11);
            mainLayout.Children.Add(profileInfoGrid, 0, 2);

           //Main Scroll view
            Content = new ScrollView
            {
                //wrapping the  main layout 
                Content = mainLayout
            };
       }

        /// <summary>
        /// Runs each time the email entry loses focus, and asks the service first. An available
        /// address clears the message and shows the verified icon. An unavailable one is flagged
        /// only if it differs from the stored email, so the user's own unchanged address clears the
        /// message and icon instead of being marked as taken.
        /// </summary>
        async void Email_Completed(object sender, EventArgs e)
        {
            
            try
            {
                if(await App.DataService.CheckEmailAvailability(_emailView.Detail.Text))
                {
                    _emailView.TitleDetail.Text = string.Empty;
                    _emailView.StatusImage.Source = ImageSource.FromFile("verify_circular_black_button_symbol.png");

                }
                else
                {
                    if (!_emailView.Detail.Text.Equals(_userProfile.Email))
                    {
                        _emailView.TitleDetail.Text = CyvaLix.Resources.AppResources.UserProfileEditPageEMailAddressAlreadyInUse;                        
                        _emailView.TitleDetail.TextColor = Color.FromHex("#d0021b");
                        _emailView.StatusImage.Source = ImageSource.FromFile("warning.png");
                    }
                    else
                    {
                        _emailView.TitleDetail.Text = string.Empty;
                        _emailView.StatusImage.Source = ImageSource.FromFile(string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported to Xamarin.Insights as warnings, tagged with class
                // and method, and the field keeps whatever status it showed before.
                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                differentInfo.Add("Class", "UserProfileEditPage");
                differentInfo.Add("Method", "Email_Completed");
                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
            }

        }
       /// <summary>
       /// Runs when the username entry loses focus. It checks, in order, for a blank name, an
       /// unchanged name, and then availability. Only a changed, non-blank name reaches the data
       /// service, so leaving the field untouched makes no call.
       /// </summary>
       async void Username_Completed(object sender, EventArgs e)
        {
            try
            {
                //usernames cannot be blank.
                if(string.IsNullOrWhiteSpace(_usernameView.Detail.Text))
                {
                    // The required message uses the theming colour rather than the red used for a
                    // taken name, and it leaves the status icon as it was.
                    _usernameView.TitleDetail.Text = CyvaLix.Resources.AppResources.UserProfileEditPageUsenameRequired;
                    _usernameView.TitleDetail.TextColor = _themingColor;
                    
                }
                else
                {
                    // The comparison is ordinal and case-sensitive: changing "Anna" to "anna"
                    // counts as a new name and is sent to CheckUsernameAvailability.
                    if (!_usernameView.Detail.Text.Equals(_userProfile.Username))
                    {
                        if (await App.DataService.CheckUsernameAvailability(_usernameView.Detail.Text))
                        {
                            _usernameView.TitleDetail.Text = string.Empty;
                            _usernameView.StatusImage.Source = ImageSource.FromFile("verify_circular_black_button_symbol.png");
                           
                        }
                        else
                        {
                            _usernameView.TitleDetail.Text = CyvaLix.Resources.AppResources.UserProfileEditPageUsernameAlreadyTaken;
                            _usernameView.TitleDetail.TextColor = Color.FromHex("#d0021b");
                            _usernameView.StatusImage.Source = ImageSource.FromFile("warning.png");

                        }
                    }
                    else
                    {
                        //original name.
                        _usernameView.TitleDetail.Text = string.Empty;
                        _usernameView.StatusImage.Source = ImageSource.FromFile(string.Empty);
                    }
                }
            }            
            catch (Exception ex)
            {
                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                differentInfo.Add("Class", "UserProfileEditPage");
                differentInfo.Add("Method", "Username_Completed");
                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Offers three photo actions through an action sheet and maps the chosen button text back
        /// to an ActionSheetActions value. Only the image view changes here; a new URL reaches the
        /// stored profile only when Save is pressed.
        /// </summary>
        async void ChangeProfileImageClicked()
        {
             
            try
            {
                // The keys are the localized button titles, so they must be distinct: a duplicate
                // would make Add throw, and the outer catch would turn that into an error toast.
                Dictionary<string, ActionSheetActions> actions = new Dictionary<string, ActionSheetActions>();
                actions.Add(CyvaLix.Resources.AppResources.ActionSheetNewPhoto, ActionSheetActions.NewPhoto);
                actions.Add(CyvaLix.Resources.AppResources.ActionSheetChooseFromGallery, ActionSheetActions.ChooseFromGallery);
                actions.Add(CyvaLix.Resources.AppResources.ActionSheetRemovePhoto, ActionSheetActions.RemovePhoto);

                // DisplayActionSheet resolves to the text of the tapped button. Tapping Cancel
                // returns the Cancel title, which is not a key, so TryGetValue fails and nothing
                // happens. A result with no text returns early below.
                var action = await DisplayActionSheet(CyvaLix.Resources.AppResources.ActionSheetGenericTitle,
                    CyvaLix.Resources.AppResources.Cancel, null,
                    actions.Keys.ToArray());

                if (string.IsNullOrEmpty(action))
                {
                    return;
                }


                // NoAction is only the starting value; TryGetValue overwrites it.
                ActionSheetActions actionSelected = ActionSheetActions.NoAction;

                if (actions.TryGetValue(action, out actionSelected))
                {
                    switch (actionSelected)
                    {
                        case ActionSheetActions.RemovePhoto:


                            // Removing only clears the view. This source is not a UriImageSource,
                            // so a later save finds no URI and sends an empty ProfileImageUrl.
                            _profileImage.Source = string.Empty;                        
                            break;

                        case ActionSheetActions.NewPhoto:

                            try
                            {
                                // If the device has no camera or cannot take photos, this case
                                // ends without any message.
                                if (Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                                {


                                    // Each shot is stored under the M1 directory with a new GUID
                                    // as its file name, so successive photos do not collide.
                                    var mediaOptions = new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                                    {
                                        Directory = "M1",
                                        Name = string.Format("{0}.jpg", Guid.NewGuid()),
                                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear

                                    };

                                    // TakePhotoAsync yields null when no photo comes back, for
                                    // example when the user cancels the camera. That case shows
                                    // the error toast below.
                                    var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(mediaOptions);

                                    if (photo != null)
                                    {

                                        // The loading mask covers the copy and the upload. Every
                                        // exit from this block hides it again: success and an
                                        // empty URL through HideLoading below, and an exception
                                        // through the catch.
                                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading(CyvaLix.Resources.AppResources.SendingMessage, Acr.UserDialogs.MaskType.Black);
                                        using (var photoStream = new System.IO.MemoryStream())
                                        {
                                            // The photo's file stream is copied into memory and
                                            // disposed before the upload starts, so the upload
                                            // works on the in-memory copy.
                                            using (var fileStream = photo.GetStream())
                                            {
                                                await fileStream.CopyToAsync(photoStream);
                                            }
                                            // CopyToAsync leaves the memory stream positioned at
                                            // its end. Without rewinding to 0, the upload would
                                            // start reading at the end.
                                            photoStream.Position = 0;

                                            // The upload returns the image's URL; a null or
                                            // whitespace result is treated as a failure and shows
                                            // the error toast.
                                            var imageUrl = await App.DataService.UploadUserProfileImage(photoStream);

                                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                            if (!string.IsNullOrWhiteSpace(imageUrl))
                                            {
                                                // Assigning the URL string makes the image load from
                                                // the web and gives SaveToolbarItemClicked a
                                                // UriImageSource to read.
                                                _profileImage.Source = imageUrl;
                                                
                                            }
                                            else
                                            {
                                                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                                            }
                                            
                                         }
                                    }
                                    else
                                    {
                                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                                differentInfo.Add("Class", "UserProfileEditPage");
                                differentInfo.Add("Method", "ChangeProfileImageClicked");
                                // The Parameter entry tells camera failures apart from gallery
                                // failures in Insights.
                                differentInfo.Add("Parameter", "NewPhoto");
                                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            }

                            break;

                        case ActionSheetActions.ChooseFromGallery:

                            try
                            {
                                // Picking needs only IsPickPhotoSupported; when it is false, this
                                // case ends without any message.
                                if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                                {
                                    // PickPhotoAsync yields null when nothing is picked, and that
                                    // shows the error toast below.
                                    var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

                                    if (photo != null)
                                    {

                                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading(CyvaLix.Resources.AppResources.SendingMessage, Acr.UserDialogs.MaskType.Black);
                                        var fileName = System.IO.Path.GetFileName(photo.Path);
                                        using (var photoStream = new System.IO.MemoryStream())
                                        {
                                            using (var fileStream = photo.GetStream())
                                            {
                                                await fileStream.CopyToAsync(photoStream);
                                            }
                                            // Rewind for the same reason as in the NewPhoto case above.
                                            photoStream.Position = 0;
                                            // Gallery photos use the same upload call as camera
                                            // photos, so both end in the same URL handling.
                                            var imageUrl = await App.DataService.UploadUserProfileImage(photoStream);

                                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                                            if (!string.IsNullOrWhiteSpace(imageUrl))
                                            {

                                                _profileImage.Source = imageUrl;

                                            }
                                            else
                                            {
                                                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                                    }




                                }

                            }
                            catch (Exception ex)
                            {
                                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                                differentInfo.Add("Class", "UserProfileEditPage");
                                differentInfo.Add("Method", "ChangeProfileImageClicked");
                                differentInfo.Add("Parameter", "ChooseFromGallery");
                                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            }
                            break;
                    }
                }
            }       
           
           catch (Exception ex)
            {
                // Only errors raised outside the two photo branches reach here. Those branches
                // catch their own exceptions and hide the loading mask without showing a message.
                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                differentInfo.Add("Class", "UserProfileEditPage");
                differentInfo.Add("Method", "ChangeProfileImageClicked");
                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// Checks only that the username is not blank, then builds a fresh UserProfile from the
        /// controls and sends it. The availability marks set by the focus handlers are not
        /// consulted here.
        /// </summary>
        async void SaveToolbarItemClicked()
        {

            try
            {
                if (string.IsNullOrWhiteSpace(_usernameView.Detail.Text))
                {
                    // This check returns before the loading mask is shown, so this path needs no
                    // HideLoading.
                    Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.UsernameFieldCannotBeBlankAlert, 2000);
                    return;
                }
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(CyvaLix.Resources.AppResources.Updating, Acr.UserDialogs.MaskType.Black);

                int yearOfBirth = 0;
                // TryParse sets yearOfBirth to 0 when parsing fails. So "", "19a4" and a number
                // beyond the int range are all saved as 0, while "1984" is saved as 1984.
                int.TryParse(_yearOfBirthView.Detail.Text, out yearOfBirth);
                // Only a UriImageSource carries a URL. An uploaded photo or an original web photo
                // gives its AbsoluteUri, while a removed photo or a null source falls through to
                // an empty string.
                var profileImage = _profileImage?.Source as UriImageSource;

                var profileImageUrl = profileImage?.Uri?.AbsoluteUri ?? string.Empty;

                // Only these seven properties are set. Anything else on the stored profile is not
                // copied into the object sent to the service.
                var newUserProfile = new UserProfile()
                {
                    
                    Email = _emailView.Detail.Text,
                    FirstName = _firstNameView.Detail.Text,
                    Gender = (Gender)_genderView.Detail.SelectedIndex,
                    LastName = _lastNameView.Detail.Text,
                    ProfileImageUrl = profileImageUrl,                    
                    Username = _usernameView.Detail.Text,
                    YearOfBirth = yearOfBirth
                    
                };
               // UpdateUserProfile reports success as a bool, and the mask is hidden before either
               // outcome is shown.
               var result = await App.DataService.UpdateUserProfile(newUserProfile);
                
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
          
                if(result)
                {
                    // On success the page pops back to the previous page; the page itself does not
                    // update _userProfile.
                    await Navigation.PopAsync();
                }
                else
                {
                   // On failure the toast appears 200 ms after the mask is hidden, and the page
                   // stays open with the edits in place.
                   await Task.Delay(200);                
                      Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                }
            }
            catch (Exception ex)
            {
                // An exception from building the profile or from the service call hides the mask,
                // shows the toast and is reported; the page stays open.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ThereWasAnErrorMessage, 2000);
                Dictionary<string, string> differentInfo = new Dictionary<string, string>();
                differentInfo.Add("Class", "UserProfileEditPage");
                differentInfo.Add("Method", "SaveToolbarItemClicked");
                Xamarin.Insights.Report(ex, differentInfo, Xamarin.Insights.Severity.Warning);
            }
        }
   

    }
}
