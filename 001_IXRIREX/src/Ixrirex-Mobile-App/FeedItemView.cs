/*
 * Builds one card of a music feed in code. It has a fixed-height header with artist, time, play
 * count, poster, play and like buttons and track title, followed by a description, hashtag links,
 * a counts row, a divider and a row of action buttons. Title, poster, description and streaming
 * URL come from bindings on the BindingContext, so the card shows whatever feed item is assigned
 * to it; the other texts stay as set here. Playback goes through the media manager held by the
 * shared NowPlayingViewModel, so every card drives the same player. MessagingCenter links the
 * cards so that starting one track resets the play icons of cards started earlier.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using XLabs.Forms;
using XLabs.Forms.Controls;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Plugin.MediaManager.Forms;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace IXRIREX
{
    /// <summary>
    /// The whole visual tree is built in the constructor and assigned to Content, with no XAML.
    /// </summary>
    public class FeedItemView : ContentView
    {
        /// <summary>
        /// Backing store for TrackStreamingUrl; it defaults to null and binds one-way, so values
        /// flow from the BindingContext into the view but never back.
        /// </summary>
        public static readonly BindableProperty TrackStreamingUrlProperty =
            BindableProperty.Create(
                propertyName: "TrackStreamingUrl",
                returnType: typeof(string),
                declaringType: typeof(FeedItemView),
                defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Resolved once in the constructor and used only to turn the bound URL into an absolute
        /// streaming URL when a track starts.
        /// </summary>
        private readonly IIxrirexRestClient RestClient;
        /// <summary>
        /// Taken from the singleton view model, so pausing here pauses whatever the app-wide player
        /// is playing, not only this card's track.
        /// </summary>
        private IMediaManager MediaPlayer;
        private IPlaybackController PlaybackController;

        /// <summary>
        /// Shared now-playing state; its IsPlaying flag decides whether a tap on the play button
        /// starts or pauses.
        /// </summary>
        NowPlayingViewModel _vm;

        public string TrackStreamingUrl
        {
            get { return (string)GetValue(TrackStreamingUrlProperty); }
            set { SetValue(TrackStreamingUrlProperty, value); }
        }

        /// <summary>
        /// Public so code holding the card can reach the play button; it is the same instance as
        /// the local play_img.
        /// </summary>
        public ImageButton playImage {get;set;}

        public FeedItemView()
        {
            RestClient = DependencyService.Get<IIxrirexRestClient>(DependencyFetchTarget.GlobalInstance);
            // Must run before the next two lines, because the player and its controller are read
            // from the view model.
            _vm = NowPlayingViewModel.GetInstance();
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            var layout = new AbsoluteLayout{ HeightRequest = 330 };

            // Binds the view's own property to the BindingContext's TrackStreamingUrl path, so
            // assigning a feed item as BindingContext supplies the URL the play handler streams.
            this.SetBinding(FeedItemView.TrackStreamingUrlProperty, "TrackStreamingUrl");

            // No layout bounds are set for this image, so the absolute layout draws it at the
            // top-left with its natural size.
            var thumb = new Image
            {
                HeightRequest = 100,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromUri(new Uri("http://media.example/wp-content/uploads/2015/09/thumbnail.png")) ,
            };

            var band_label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 20,
                Text = "Sample Artist"
            };

            var time_created_label = new Label
            {
                TextColor = Color.Gray,
                FontSize = 11,
                Text = "2 days ago"
            };

            var plays_numb = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 12,
                Text = "14,563,894"
            };

            var plays_label = new Label
            {
                TextColor = Color.Gray,
                FontSize = 12,
                Text = "Plays"
            };

            var device = Resolver.Resolve<IDevice>();

            // Width is half the display width reported by the XLabs device service; the bounds
            // below right-align it.
            var profile_img = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = (device.Display.Width / 2),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromUri(new Uri("http://media.example/wp-content/uploads/2015/09/profile.png")) ,
            };

            // Once a BindingContext with TrackPosterUrl is present, this binding replaces the URI
            // source set in the initializer.
            profile_img.SetBinding(Image.SourceProperty, "TrackPosterUrl");

            var play_img = new ImageButton
            {
                Source = ImageSource.FromFile("play_icon.png"),
                WidthRequest = 50,
                HeightRequest = 50,
            };

            playImage = play_img;

            // Chooses play or pause from the shared IsPlaying flag and the file name of the
            // button's current icon, so the icon doubles as this card's own state.
            playImage.Clicked += async (sender, e) =>
            {
                var img = (ImageButton)sender;
                var source = img.Source as FileImageSource;

                // Pauses only when this icon still shows play while something is playing, which
                // means another card's track. Whether the branch below then starts this track
                // depends on IsPlaying having become false after the pause.
                if (source.File.Equals("play_icon.png") && _vm.IsPlaying)
                {
                    await PlaybackController.Pause();  
                }

                // With nothing playing, the card's URL is resolved through the REST client into an
                // absolute streaming URL and started as audio.
                if (!_vm.IsPlaying)
                {
                    IxrirexConstants.CURRENT_RADIO = "Feed";
                    await MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(TrackStreamingUrl, RestClient), MediaFileType.Audio);
                    // Every started card registers a callback under the same subscriber and
                    // message, each capturing its own button. The Send below therefore runs all of
                    // them and turns every started card's icon back to play.
                    MessagingCenter.Subscribe<MessagingPage>(IxrirexConstants.MESSAGE_PAGE, "pause", (sender1) =>
                    {
                        img.Source = ImageSource.FromFile("play_icon.png");
                    });

                    // This also resets this card's own icon, which is why the pause icon is set
                    // only after the send. Example: with card A started earlier, once card B
                    // starts, A's callback sets A to play, B's sets B to play, and the next line
                    // sets B to pause.
                    MessagingCenter.Send<MessagingPage> (IxrirexConstants.MESSAGE_PAGE, "pause");
                    img.Source = ImageSource.FromFile("pause_icon.png");
                }
                else
                {
                    // Reached while IsPlaying is still true, for example when this card's own
                    // track is playing and its icon shows pause: it pauses and shows play again.
                    await PlaybackController.Pause();
                    img.Source = ImageSource.FromFile("play_icon.png");
                }
            };

            var like_img = new ImageButton
            {
                Source = ImageSource.FromFile("like_icon.png"),
                WidthRequest = 25,
                HeightRequest = 25,
            };

            // Toggles purely on the icon file name; the handler only swaps the icon and keeps no
            // other like state.
            like_img.Clicked += (sender, e) =>
            {
                var img = (ImageButton)sender;
                var source = img.Source as FileImageSource;

                if (source.File.Equals("like_icon.png"))
                {
                    img.Source = ImageSource.FromFile("like_filled_icon.png");
                }
                else
                {
                    img.Source = ImageSource.FromFile("like_icon.png");
                }
            };

            // ExtendedLabel is used for IsUnderline; the text comes from the TrackTitle binding
            // below.
            var song_label = new ExtendedLabel
            {
                Text = "Imagin Dragons - Night Visions",
                FontAttributes = FontAttributes.Bold,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 20,
                IsUnderline = true
            };

            song_label.SetBinding(Label.TextProperty, "TrackTitle");

            // PositionProportional treats x and y as fractions of the free space and keeps the
            // natural size: x = (layout width − child width) × x, and likewise for y.
            AbsoluteLayout.SetLayoutFlags(band_label,
                AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(band_label,
                new Rectangle(.36, .01, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(time_created_label,
                AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(time_created_label,
                new Rectangle(.26, .1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(plays_numb,
                AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(plays_numb,
                new Rectangle(.97, .04, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(plays_label,
                AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(plays_label,
                new Rectangle(.97, .1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(profile_img,
                AbsoluteLayoutFlags.PositionProportional);
            // An x of 1 places the poster flush with the right edge of the header.
            AbsoluteLayout.SetLayoutBounds(profile_img,
                new Rectangle(1, .68, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(playImage,
                AbsoluteLayoutFlags.PositionProportional);
            // Example: if the layout gets its requested height of 330, the 50-high button sits at
            // (330 − 50) × .60 = 168 from the top, centred horizontally at .51.
            AbsoluteLayout.SetLayoutBounds(playImage,
                new Rectangle(.51, .60, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(like_img,
                AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(like_img,
                new Rectangle(.97, .8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(song_label,
               AbsoluteLayoutFlags.PositionProportional);
            // x 0 and y .97 put the title at the bottom-left of the header.
            AbsoluteLayout.SetLayoutBounds(song_label,
                new Rectangle(0, .97, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Children are drawn in insertion order, so later items such as the play button and
            // title appear on top of the poster where they overlap.
            layout.Children.Add(thumb);
            layout.Children.Add(band_label);
            layout.Children.Add(time_created_label);
            layout.Children.Add(plays_numb);
            layout.Children.Add(plays_label);
            layout.Children.Add(profile_img);
            layout.Children.Add(playImage);
            layout.Children.Add(like_img);
            layout.Children.Add(song_label);


            var description_label = new Label
            {
                Text = "This is a beat my boyfriend made that is super hot!",
                TextColor = Color.Black.AddLuminosity(.4),
                FontSize = 18,
                FontFamily = "Verdana"
            };

            // Bound to TrackDescription, replacing the initial text once a feed item is assigned.
            description_label.SetBinding(Label.TextProperty, "TrackDescription");

            var hash_tag_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            // The two tag links are fixed here and not bound to the feed item.
            var hash_tag_label1 = new HyperLinkLabel
            {
                Text = "#HotBeats",
                TextColor = Color.FromHex("#3385D6"),
                Subject = "##HotBeats",
            };

            var hash_tag_label2 = new HyperLinkLabel
            {
                Text = "#Clubbeats",
                TextColor = Color.FromHex("#3385D6"),
                Subject = "##Clubbeats",
            };

            hash_tag_layout.Children.Add(hash_tag_label1);
            hash_tag_layout.Children.Add(hash_tag_label2);

            // Likes, eqqos and comment counts separated by bullet labels; these texts are fixed
            // and not bound.
            var middle_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
            };

            var middle_label_likes = new Label
            {
                Text = "113.2K likes",
                TextColor = Color.Gray.AddLuminosity(.2),
                FontSize = 13,
            };

            var middle_label_1 = new Label
            {
                Text = "•",
                TextColor = Color.Gray.AddLuminosity(.2),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
            };

            var middle_label_eqqos = new Label
            {
                Text = "12000 eqqos",
                TextColor = Color.Gray.AddLuminosity(.2),
                FontSize = 13,
            };

            var middle_label_2 = new Label
            {
                Text = "•",
                TextColor = Color.Gray.AddLuminosity(.2),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
            };

            var middle_label_comments = new Label
            {
                Text = "125 Comments",
                TextColor = Color.Gray.AddLuminosity(.2),
                FontSize = 13,
            };

            middle_layout.Children.Add(middle_label_likes);
            middle_layout.Children.Add(middle_label_1);
            middle_layout.Children.Add(middle_label_eqqos);
            middle_layout.Children.Add(middle_label_2);
            middle_layout.Children.Add(middle_label_comments);

            var divider = new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 1,
                Opacity = .5
            };

            var bottom_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 10, 0, 10)
            };

            // None of the four action buttons gets a Clicked handler in this view.
            var bottom_share_img = new ImageButton
            {
                Source = ImageSource.FromFile("share_icon.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageHeightRequest = 40,
                ImageWidthRequest =40,
            };

            var bottom_message_img = new ImageButton
            {
                Source = ImageSource.FromFile("comment_icon.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageHeightRequest = 40,
                ImageWidthRequest =40
            };

            var bottom_add_img = new ImageButton
            {
                Source = ImageSource.FromFile("cart_add_icon.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageHeightRequest = 40,
                ImageWidthRequest =50
            };

            var bottom_more_img = new ImageButton
            {
                Source = ImageSource.FromFile("More_Filled_50.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageHeightRequest = 40,
                ImageWidthRequest =40
            };

            bottom_layout.Children.Add(bottom_share_img);
            bottom_layout.Children.Add(bottom_message_img);
            bottom_layout.Children.Add(bottom_add_img);
            bottom_layout.Children.Add(bottom_more_img);

            // Stacks header, description, hashtags, counts, divider and actions vertically, with
            // 20 units of bottom padding separating consecutive cards.
            var vertical_layout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };

            vertical_layout.Children.Add(layout);
            vertical_layout.Children.Add(description_label);
            vertical_layout.Children.Add(hash_tag_layout);
            vertical_layout.Children.Add(middle_layout);
            vertical_layout.Children.Add(divider);
            vertical_layout.Children.Add(bottom_layout);

            // Setting Content last publishes the finished tree as this view's content.
            Content = vertical_layout;
        }
    }
}
