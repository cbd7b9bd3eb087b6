/*
 * Lists an article's gallery images and lets the user add new ones from the camera or the device
 * photo library. The constructor fills MediaItems with the article's Target children and builds a
 * list above an add button. Each add goes through an action sheet, capture or pick, a description
 * prompt, a copy into memory and an upload through App.DataService.UploadImage. A successful
 * result is appended to both the shared article's Children and MediaItems, and
 * ArticleEditTabbedPage later rebuilds the saved image set from MediaItems. Tapping a row
 * publishes the selected Item through MessagingCenter under "ItemSelected".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin;

namespace CyvaLix.Pages.ArticleEditPages
{
    public class ArticleEditGalleryPage: ContentPage
    {
        /// <summary>
        /// The same ArticleFull instance the tabbed page hands to every tab, so changes made here
        /// are seen by the save in ArticleEditTabbedPage.
        /// </summary>
        ArticleFull _article;
        /// <summary>
        /// An ObservableCollection, so each Add after an upload shows up in the bound ListView
        /// without rebinding. It is public because SaveArticle reads it to decide which images the
        /// article keeps.
        /// </summary>
        public ObservableCollection<Target> MediaItems = new ObservableCollection<Target>(); 

        public ArticleEditGalleryPage(ArticleFull article)
        {
            _article = article;
            
            // Children must be non-null here; ArticleEditTabbedPage replaces a null list with an
            // empty one before building this page. Only children whose runtime type is Target are
            // listed.
            foreach (var item in _article.Children.OfType<Target>())
            {
                MediaItems.Add(item);
            }
            
            Title = AppResources.ArticleEditGalleryPageTitle;
            Icon = "ic_photo_library.png";

            // The list takes all the height left over, and the add button gets a fixed 60-unit row
            // below it.
            var grid = new Grid() {Padding = new Thickness(20)};
            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition {Height = new GridLength(60, GridUnitType.Absolute)}
            };

            // Each row is rendered by ItemCell at 80 units high, bound to the live MediaItems
            // collection.
            var listView = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand, ItemTemplate = new DataTemplate(typeof (ItemCell)),
                BindingContext = this, ItemsSource = MediaItems, RowHeight = 80
            };

            listView.ItemSelected += ListView_ItemSelected;
            
            grid.Children.Add(listView,0,0);

            var addImageButton = new Button()
            {
                Text = AppResources.ArticleEditGalleryPageAddImageButtonText,
                HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18, TextColor = Color.White, BackgroundColor = Color.FromHex("32ab3a"), BorderRadius = 5
            };
            
            
            addImageButton.Clicked += AddImageButton_Clicked;

            grid.Children.Add(addImageButton,0,1);
            
            Content = grid;
        }

        /// <summary>
        /// Sends the tapped item, then clears the selection so the same row can be tapped again.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            // Clearing SelectedItem raises ItemSelected a second time with null; this check stops
            // that event from sending a message. Selections that are not an Item are ignored as
            // well.
            if (item != null)
            {
                MessagingCenter.Send(item, "ItemSelected");
                ((ListView) sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// An async void event handler: the outer try/catch keeps any exception from escaping to
        /// the UI thread, and each branch has its own inner catch.
        /// </summary>
        private async void AddImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The map from localized label to action serves two purposes: its keys become the
                // sheet's buttons, and the chosen label is looked up again to find the action. Two
                // resources with the same text would make Add throw, which the outer catch
                // handles.
                var actions = new System.Collections.Generic.Dictionary<string, ActionSheetActions>();
                actions.Add(AppResources.ActionSheetNewPhoto, ActionSheetActions.NewPhoto);
                actions.Add(AppResources.ActionSheetChooseFromGallery, ActionSheetActions.ChooseFromGallery);
                
                // Returns the text of the tapped button. Cancel returns the Cancel text, which is
                // not a key, so the lookup below does nothing.
                string action = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null, actions.Keys.ToArray());
            
                // A null or blank result, for example when the sheet is dismissed without a
                // button, ends the handler with no message.
                if (string.IsNullOrWhiteSpace(action))
                {
                    return;
                }

                // The initial value is only a default; TryGetValue overwrites it.
                ActionSheetActions resultAction = ActionSheetActions.NoAction;

                if (actions.TryGetValue(action, out resultAction))
                {
                    switch (resultAction)
                    {
                        case ActionSheetActions.NewPhoto:

                            try
                            {
                                // If there is no camera or capture is not supported, nothing
                                // happens and no message is shown.
                                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                                {
                                    // A new Guid gives each capture a unique .jpg name. The same
                                    // Name is used as the upload file name below.
                                    var mediaOptions = new StoreCameraMediaOptions()
                                    {
                                        Directory = "M1",
                                        Name = $"{Guid.NewGuid()}.jpg",
                                        DefaultCamera = CameraDevice.Rear
                                    };
                                    // Null when the user backs out of the camera, which leads to
                                    // the error image in the else branch.
                                    var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                                    if (file != null)
                                    {
                                        //we need to get the photo description

                                        var photoDescription = await
                                            UserDialogs.Instance.PromptAsync(
                                                AppResources.PhotoDescriptionPromptDetail,
                                                AppResources.PhotoDescriptionPromptTitle,
                                                AppResources.SaveButtonText, AppResources.Cancel);


                                        // Cancelling the description prompt ends the handler
                                        // before the loading mask is shown, so nothing is
                                        // uploaded.
                                        if (!photoDescription.Ok)
                                        {
                                            return;
                                        }



                                        UserDialogs.Instance.ShowLoading(AppResources.SendingMessage,
                                            MaskType.Black);

                                        //make stream
                                        using (var photoStream = new System.IO.MemoryStream())
                                        {
                                            // The whole photo is read into memory so the file
                                            // stream can be closed before the upload starts.
                                            using (var fileStream = file.GetStream())
                                            {
                                                await fileStream.CopyToAsync(photoStream);
                                            }

                                            // CopyToAsync leaves the position at the end; without
                                            // this rewind the upload would read zero bytes.
                                            photoStream.Position = 0;

                                            //upload the image
                                            var imageResult =
                                                await App.DataService.UploadImage(mediaOptions.Name, true, photoStream);

                                            // Hidden before the result check so the mask never
                                            // stays up on either outcome; after an exception the
                                            // catch below hides it.
                                            UserDialogs.Instance.HideLoading();

                                            // A null result counts as a failed upload. On success
                                            // the prompt text, which may be empty, becomes the
                                            // image title.
                                            if (imageResult != null)
                                            {
                                                imageResult.Title = photoDescription.Text;


                                                // The article gets the image right away, but
                                                // SaveArticle later removes every Image child and
                                                // re-adds them from MediaItems, so MediaItems
                                                // decides what is saved.
                                                _article.Children.Add(imageResult);

                                                MediaItems.Add(imageResult);

                                            }
                                            else
                                            {
                                                UserDialogs.Instance.ShowImage(App.ErrorImage,
                                                    AppResources.ThereWasAnErrorMessage, 2000);
                                            }


                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.ShowImage(App.ErrorImage,
                                            AppResources.ThereWasAnErrorMessage, 2000);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors here are only reported, not shown to the user, unlike
                                // failures caught by the outer handler; the mask is hidden.
                                UserDialogs.Instance.HideLoading();
                                // The "Parameter" entry tells this branch's reports apart from the
                                // gallery branch's; the Class and Method values are sent as
                                // written.
                                var parameters = new System.Collections.Generic.Dictionary<string, string>();
                                parameters.Add("Class", "ArticleEditMainPropertiesPage");
                                parameters.Add("Method", "MainImageTapped");
                                parameters.Add("Parameter", "Nova fotografija");
                                Insights.Report(ex, parameters);
                            }

                            break;

                        case ActionSheetActions.ChooseFromGallery:

                            try
                            {
                                // If picking is not supported, nothing happens and no message is
                                // shown.
                                if (CrossMedia.Current.IsPickPhotoSupported)
                                {
                                    // Null when the user closes the picker without choosing, which
                                    // leads to the error image in the else branch.
                                    var file = await CrossMedia.Current.PickPhotoAsync();

                                    if (file != null)
                                    {
                                        //we need to get the photo description

                                        var photoDescription = await
                                            UserDialogs.Instance.PromptAsync(
                                                AppResources.PhotoDescriptionPromptDetail,
                                                AppResources.PhotoDescriptionPromptTitle,
                                                AppResources.SaveButtonText, AppResources.Cancel);


                                        if (!photoDescription.Ok)
                                        {
                                            return;
                                        }



                                        UserDialogs.Instance.ShowLoading(AppResources.SendingMessage,
                                            MaskType.Black);


                                        // Unlike the camera branch, the upload uses the picked
                                        // file's own name taken from its device path, not a
                                        // generated Guid name.
                                        var filename = System.IO.Path.GetFileName(file.Path);


                                        //make stream
                                        using (var photoStream = new System.IO.MemoryStream())
                                        {
                                            using (var fileStream = file.GetStream())
                                            {
                                                await fileStream.CopyToAsync(photoStream);
                                            }

                                            // Rewinds the filled memory stream to the start so the
                                            // upload reads it from the first byte.
                                            photoStream.Position = 0;

                                            //upload the image
                                            var imageResult =
                                                await App.DataService.UploadImage(filename, true, photoStream);

                                            UserDialogs.Instance.HideLoading();

                                            if (imageResult != null)
                                            {
                                                imageResult.Title = photoDescription.Text;


                                                _article.Children.Add(imageResult);

                                                MediaItems.Add(imageResult);

                                            }
                                            else
                                            {
                                                UserDialogs.Instance.ShowImage(App.ErrorImage,
                                                    AppResources.ThereWasAnErrorMessage, 2000);
                                            }


                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.ShowImage(App.ErrorImage,
                                            AppResources.ThereWasAnErrorMessage, 2000);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                UserDialogs.Instance.HideLoading();
                                var parameters = new System.Collections.Generic.Dictionary<string, string>();
                                parameters.Add("Class", "ArticleEditMainPropertiesPage");
                                parameters.Add("Method", "MainImageTapped");
                                parameters.Add("Parameter", "Odaberi iz galerije");
                                Insights.Report(ex, parameters);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the two inner try blocks, such as the action
                // sheet or the dictionary setup. Unlike the inner catches, it also shows the error
                // image; its report has no "Parameter" entry.
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                var parameters = new System.Collections.Generic.Dictionary<string, string>();
                parameters.Add("Class", "ArticleEditMainPropertiesPage");
                parameters.Add("Method", "MainImageTapped");
                Insights.Report(ex, parameters);
            }
        }
    }
}
