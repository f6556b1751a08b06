/*
 * A Xamarin.Forms page for editing a user profile: picture, name, username, website, bio, and a
 * private section with email and phone. Every input is bound by path to a ProfileEditViewModel
 * used as BindingContext, which must supply CurrentUser, SaveCommand, CloseCommand, Photo,
 * Welcomed and IsUserNameInUse. The constructor builds the controls, wires their events and
 * assembles a scrolling layout, while the Appearing handler initializes the media plugin, sends a
 * screen-tracking message and overrides the picture and email from the current user. Several
 * handlers cast BindingContext to ProfileEditViewModel without a check, so the context must be
 * assigned before the page appears or is used. A new photo is not uploaded here; it is only handed
 * to the view model's Photo, and saving or closing happens through the bound commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Akavache;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    /// <summary>
    /// Full-screen profile editor that also acts as an IAnimationPage by exposing PageAnimation and
    /// the two animation callbacks at the end of the class.
    /// </summary>
    public class ProfileEdit : XLabs.Forms.Mvvm.BaseView, IAnimationPage
    {
        /// <summary>
        /// Animation reported through IAnimationPage: a short slide in from the bottom.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation()
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };
        /// <summary>
        /// Tappable circular profile picture whose Source is set by binding, by the photo menu and
        /// by the Appearing handler, so the most recent of these wins.
        /// </summary>
        private CachedImageButton ProfileImage { get; set; }
        private CustomEntry Name { get; set; }
        private CustomEntry NickName { get; set; }
        private CustomEntry WebSite { get; set; }
        private IxrirexEditor Bio { get; set; }
        private CustomButton SaveButton { get; set; }
        private CustomButton CloseButton { get; set; }
        private CustomEntry Email { get; set; }
        private CustomEntry Phone { get; set; }

        /// <summary>
        /// Builds every control and the layout once; values arrive later through the bindings and
        /// the Appearing handler.
        /// </summary>
        public ProfileEdit()
        {
            this.BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The platform navigation bar is hidden because the page draws its own top bar with
            // Cancel and Save.
            NavigationPage.SetHasNavigationBar(this, false);

            ProfileImage = new CachedImageButton()
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 75,
                HeightRequest = 75,
                Source = "ProfileDefaultImage.jpg",
                ErrorPlaceholder = "ProfileDefaultImage.jpg",
                LoadingPlaceholder = "ProfileDefaultImage.jpg",
                HorizontalOptions = LayoutOptions.Center
            };
            ProfileImage.SetBinding(CachedImage.SourceProperty, "CurrentUser.Picture");
            // Crops the image to a circle with a border of width 10 in the given hex colour.
            ProfileImage.Transformations.Add(new CircleTransformation(10, "#41c1b7"));
            ProfileImage.Clicked += async delegate
            {
                // The sheet's result is coalesced to an empty string so the Equals calls below
                // cannot throw; an empty result or "Cancel" matches no branch and leaves the
                // picture unchanged.
                var choice = await DisplayActionSheet("Change Profile Picture", "Cancel", "Remove Current Photo",
                "Take Photo",
                "Choose from Library"
                    ) ?? "";
                await Task.Delay(300);
                if (choice.Equals("Remove Current Photo"))
                {
                    // Sets the displayed image and CurrentUser.Picture to the same server image
                    // path built from IXRIREX_API_URL, so the view model holds what the user sees.
                    ProfileImage.Source = IxrirexConstants.IXRIREX_API_URL + "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg";
                    (BindingContext as ProfileEditViewModel).CurrentUser.Picture = IxrirexConstants.IXRIREX_API_URL + "/s3/82a06990-cd65-11e5-91c0-218437c3cf10.jpg";
                }
                else if (choice.Equals("Take Photo"))
                {
                    // Camera presence is checked before capture support: no camera gives a warning
                    // toast, while a camera that cannot take photos gives an alert.
                    if (CrossMedia.Current.IsCameraAvailable)
                    {
                        if (CrossMedia.Current.IsTakePhotoSupported)
                        {
                            // The capture is stored as IxrirexImages/profile.jpg; TakePhotoAsync
                            // returns null when the user cancels, and then nothing changes.
                            MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                Directory = "IxrirexImages",
                                Name = "profile.jpg"
                            });
                            if (photo != null)
                            {
                                (BindingContext as ProfileEditViewModel).Photo = photo;
                                // FromStream keeps a factory rather than a stream, so each image
                                // load calls photo.GetStream() again; the MediaFile must stay
                                // usable while it is displayed.
                                ProfileImage.Source = ImageSource.FromStream(() =>
                                {
                                    var stream = photo.GetStream();
                                    return stream;
                                });
                            }
                        }
                        else
                        {
                            await DisplayAlert("Error", "Un-Supported", "OK");
                        }
                    }
                    else
                    {
                        IxrirexConstants.Toast(ToastType.WARN, "Camera not available", 2);
                    }
                }
                else if (choice.Equals("Choose from Library"))
                {
                    if (CrossMedia.Current.IsTakePhotoSupported)
                    {
                        // Picks from the library with default options; a null result from a
                        // cancelled pick keeps the current image.
                        MediaFile photo = await CrossMedia.Current.PickPhotoAsync(null);
                        if (photo != null)
                        {
                            (BindingContext as ProfileEditViewModel).Photo = photo;
                            ProfileImage.Source = ImageSource.FromStream(() =>
                            {
                                var stream = photo.GetStream();
                                return stream;
                            });
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "Un-Supported", "OK");
                    }
                }
            };

            Name = new CustomEntry() { HasBorder = false, BackgroundColor = Color.White, Placeholder = "Name", TextColor = IxrirexConstants.IXRIREX_BLACK };
            Name.SetBinding(Entry.TextProperty, "CurrentUser.Name");

            NickName = new CustomEntry() { HasBorder = false, BackgroundColor = Color.White, Placeholder = "Username", TextColor = IxrirexConstants.IXRIREX_BLACK };
            NickName.SetBinding(Entry.TextProperty, "CurrentUser.NickName");
            // The username is checked both when the return key finishes editing and when the field
            // loses focus, so one edit can run the check and show the alert twice.
            NickName.Completed += CheckCurrentNickName;
            NickName.Unfocused += CheckCurrentNickName;

            WebSite = new CustomEntry() { HasBorder = false, BackgroundColor = Color.White, Placeholder = "Website", Keyboard = Keyboard.Url, TextColor = IxrirexConstants.IXRIREX_BLACK };
            WebSite.SetBinding(Entry.TextProperty, "CurrentUser.WebSite");

            Bio = new IxrirexEditor() { HeightRequest = 60 };
            Bio.SetBinding(Editor.TextProperty, "CurrentUser.Bio");
            // Caps the bio at 140 characters by putting back the previous text. Example: pasting
            // 50 characters into a 100-character bio gives 150, so the text reverts to the 100;
            // that reassignment raises TextChanged again with 100 characters, which passes. A null
            // NewTextValue makes the comparison false.
            Bio.TextChanged += delegate (object sender, TextChangedEventArgs e)
            {
                if (e.NewTextValue?.Length > 140)
                {
                    // The alert is not awaited, so the text reverts immediately while the alert is
                    // still showing.
                    this.DisplayAlert("", "Too many characters", "OK");
                    Bio.Text = e.OldTextValue;
                }
            };

            SaveButton = new CustomButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Text = "Save",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                AndroidWrapText = true
            };
            // Save has no click handler here; all save logic lives in the view model's
            // SaveCommand.
            SaveButton.SetBinding(Button.CommandProperty, "SaveCommand");


            CloseButton = new CustomButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Text = "Cancel",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                AndroidWrapText = true
            };
            CloseButton.SetBinding(Button.CommandProperty, "CloseCommand");

            Email = new CustomEntry() { HasBorder = false, BackgroundColor = Color.White, Placeholder = "Email", Keyboard = Keyboard.Email, TextColor = IxrirexConstants.IXRIREX_BLACK };

            // The validation behavior is attached before the binding, so it also sees the bound
            // value when that value first arrives.
            Email.Behaviors.Add(new EmailValidationBehavior());
            Email.SetBinding(Entry.TextProperty, "CurrentUser.Email");

            Phone = new CustomEntry() { HasBorder = false, BackgroundColor = Color.White, Placeholder = "Phone", Keyboard = Keyboard.Telephone, TextColor = IxrirexConstants.IXRIREX_BLACK };

            Phone.SetBinding(Entry.TextProperty, "CurrentUser.Phone");
            // Shows the messaging-rate warning every time the phone field loses focus, whatever
            // its contents.
            Phone.Unfocused += delegate
            {
                IxrirexConstants.Toast(ToastType.WARN, "By Entering a phone number you will recieve a text to confirm. Standard text messaging rates will apply", duration: 6);
            };
            Phone.TextChanged += delegate (object sender, TextChangedEventArgs e)
            {
                // Clears CurrentUser.Code only when both old and new text are non-null and differ.
                // Example: "555" to "5551" clears it; the first bound value (old null to "555")
                // does not, so a stored code survives the page loading.
                if (e.OldTextValue != null && e.NewTextValue != null && !e.OldTextValue.Equals(e.NewTextValue))
                {
                    (this.BindingContext as ProfileEditViewModel).CurrentUser.Code = "";
                }
            };

            // Header block: a transparent spacer of ToPixels(38), the top bar with Cancel, title
            // and Save, then a 2-unit divider.
            var mainstack = new StackLayout()
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
                Children = {
                    new StackLayout()//buffer
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest= IxrirexConstants.ToPixels(38),
                        BackgroundColor = Color.Transparent,
                    },
                    new StackLayout(){
                        Spacing = 15,
                        Padding = Device.OS == TargetPlatform.Android ? new Thickness(0,0,0,0) : new Thickness(10,0,10,0),
                        BackgroundColor = Color.Transparent,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                        Children = {
                            CloseButton,
                            new ExtendedLabel()
                            {
                                FontFamily = IxrirexConstants.IXRIREX_FONT,
                                Text = "EDIT PROFILE",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = IxrirexConstants.IXRIREX_BLACK,
                                FontSize = 20,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            },
                            SaveButton
                        }
                    },
                    new BoxView()//Line
                    {
                        HeightRequest = 2,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY
                    }
                }
            };
            // Header followed by the form column; each text field sits in its own stack with a
            // 1-unit grey line beneath it.
            var mainContent = new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    mainstack,
                    new StackLayout()
                    {
                        Padding = new Thickness(10,0,10,0),
                        Spacing = 5,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            ProfileImage,
                            new StackLayout(){
                                Spacing = 1,
                                Padding = new Thickness(0),
                                Children={
                                    Name,
                                    new BoxView()
                                    {
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HeightRequest= 1
                                    }
                                }
                            },
                            new StackLayout(){
                                Spacing = 1,
                                Padding = new Thickness(0),
                                Children={
                                    NickName,
                                    new BoxView()
                                    {
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HeightRequest = 1
                                    }
                                }
                            },
                            new StackLayout(){
                                Spacing = 1,
                                Padding = new Thickness(0),
                                Children={
                                    WebSite,
                                    new BoxView()
                                    {
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HeightRequest= 1
                                    }
                                }
                            },
                            new Label(){Text="Bio (140 chars):"},
                            Bio,
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Spacing = 0,
                                Children={
                                    new BoxView(){
                                        // Section banner: grey lines above and below a slightly
                                        // darkened "PRIVATE INFORMATION" label that separates the
                                        // public fields from email and phone.
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HorizontalOptions=LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Start,
                                        HeightRequest=1
                                    },
                                    new Label(){
                                            Text="PRIVATE INFORMATION",
                                            HeightRequest=50,
                                        VerticalOptions =LayoutOptions.Center,
                                            TextColor =IxrirexConstants.IXRIREX_MID_GREY,
                                            VerticalTextAlignment = TextAlignment.Center
                                        },
                                    new BoxView(){
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HorizontalOptions=LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.End,
                                        HeightRequest=1
                                    }
                                },
                                BackgroundColor= Color.White.AddLuminosity(-0.02),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            },
                            new StackLayout()
                            {
                                Spacing=1,
                                Padding = new Thickness(0),
                                Children={
                                    Email,
                                    new BoxView()
                                    {
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HeightRequest= 1
                                    }
                                }
                            },
                            new StackLayout()
                            {
                                Spacing=1,
                                Padding = new Thickness(0),
                                Children={
                                    Phone,
                                    new Label()
                                    {
                                        Text = "By Entering a phone number you will recieve a text to confirm. Standard text messaging rates will apply",
                                        TextColor = IxrirexConstants.IXRIREX_GREEN,
                                        FontSize = 11,
                                        BackgroundColor= Color.White.AddLuminosity(-0.02),
                                    },
                                    new BoxView()
                                    {
                                        Color = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                        HeightRequest= 1
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // The ScrollView lets the whole form scroll when it is taller than the screen.
            var mscroll = new ScrollView()
            {
                Content = mainContent
            };
            this.Content = mscroll;
            // Runs on every appearance, not just the first, so the picture and email overrides
            // below are reapplied each time the page returns to view.
            this.Appearing += async delegate
            {
                // The media plugin is initialized here, before the Take Photo or Choose from
                // Library branches of the picture menu read its capability flags.
                await CrossMedia.Current.Initialize();
                // Reports a screen event with page "profile-edit" through MessagingCenter under
                // the "mix-event" message.
                MessagingCenter.Send(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent { EventType = IxrirexMixEventType.Screen, Properties = new Dictionary<string, object> { { "page", "profile-edit" } } });
                var pve = this.BindingContext as ProfileEditViewModel;
                var user = pve.CurrentUser;
                // A non-null picture becomes a UriImageSource cached for five minutes; new Uri
                // throws if the stored value is not an absolute URI. A null picture falls back to
                // the bundled default image.
                if (user.Picture != null)
                {
                    ProfileImage.Source = new UriImageSource() { Uri = new Uri(user.Picture), CachingEnabled = true, CacheValidity = TimeSpan.FromMinutes(5) };
                }
                else
                {
                    ProfileImage.Source = "ProfileDefaultImage.jpg";
                }
                // A non-blank Username replaces the email text; because Entry.Text binds two-way
                // by default, this also writes the username into CurrentUser.Email.
                if (!string.IsNullOrWhiteSpace(user?.Username))
                {
                    Email.Text = user?.Username;
                }
                // When the view model reports Welcomed, Cancel is hidden and Save is the only exit
                // in the top bar.
                if (pve.Welcomed)
                {
                    CloseButton.IsVisible = false;
                }

            };
        }

        /// <summary>
        /// Forces a garbage collection each time the page disappears, after the base handling.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }

        /// <summary>
        /// Async event handler shared by the username field's Completed and Unfocused events. It
        /// only warns with an alert when the view model reports the name as taken; the text is kept
        /// and saving is not blocked here.
        /// </summary>
        private async void CheckCurrentNickName(object sender, EventArgs e)
        {
            var pve = this.BindingContext as ProfileEditViewModel;
            var inuse = await pve.IsUserNameInUse();
            if (inuse)
            {
                await this.DisplayAlert("", "Username In-use", "OK");
            }
        }

        /// <summary>
        /// Empty: required by IAnimationPage, with no work at the start or end of the animation.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
