/*
 * Builds the list cell for one feed item. Its parts are stacked top to bottom: a top part, a
 * middle media part, a padded row holding a bold green title button and a social part, and a gray
 * separator. The constructor runs InitializeCell, which takes the media player from the view model
 * given by NowPlayingViewModel.GetInstance(). It passes that player, the rest client and the
 * clipboard service into the sub-cells. When the binding context changes, the new context is kept
 * as Item if it is a FeedItem. SetupCell sizes the view and its parent list row from the item's
 * poster height.
 */
using System;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using static IXRIREX.IxrirexConstants;

namespace IXRIREX
{
    public class FeedViewCell : ViewCell
    {
        private IMediaManager MediaPlayer;

        private IPlaybackController PlaybackController;

        private string TrackStreamingUrl
        {
            get;set;
        }

        private Button TitleLabel
        {
            get; set;
        }

        private FeedItem Item
        {
            get;set;
        }


        private PopupLayout PopupButtonsLayout
        {
            get; set;
        }

        /// <summary>
        /// Separator to display between other FeedItem cells
        /// </summary>
        private BoxView CellSeparator
        {
            get;set;
        }

        /// <summary>
        /// The work is posted to the main thread, so the base handling and the Item update run
        /// after this method returns rather than during it. An exception thrown inside the posted
        /// action is caught and ignored. Item ends up null when the new context is not a FeedItem.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    base.OnBindingContextChanged();
                    Item = BindingContext as FeedItem;

                    if (Item == null)
                        return;

                }
                catch (Exception) { }
            });
            
        }

        /// <summary>
        /// Field initializers run before the constructor body, so RestClient, Clipboard and _vm are
        /// already set when InitializeCell reads them.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        private IClipboardService Clipboard = DependencyService.Get<IClipboardService>();

        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

        public FeedViewCell()
        {

          
            InitializeCell();

        }

        protected void InitializeCell()
        {
          

            // PlaybackController is read from this player once, when the cell is built.
            MediaPlayer = _vm.MediaPlayer;
            PlaybackController = MediaPlayer.PlaybackController;

            // Used as the left and right padding of the row that holds the title and the social
            // part.
            var buttonPadding = IxrirexConstants.ToPixels(24);

            //title button should just be a link
            this.TitleLabel = new ExtendedButton()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
                HeightRequest = IxrirexConstants.ToPixels(50),
                HorizontalContentAlignment = TextAlignment.Start,
                VerticalContentAlignment = TextAlignment.End,
                FontSize = 16,
                BorderColor = Color.Transparent,
                BorderRadius = 0,
                BorderWidth = 0,
            };

            // Bound by property name, so the title text follows the TrackTitle of whatever binding
            // context the cell receives.
            this.TitleLabel.SetBinding(Button.TextProperty, nameof(FeedItem.TrackTitle));


            // Lightened gray, 5 units tall, and added last so it sits between one feed cell and
            // the next.
            this.CellSeparator = new BoxView()
            {
                Color = Color.Gray.AddLuminosity(.4),
                HeightRequest = 5
            };




		 	//create top FeedItem part
			var topCell = new FeedTopViewCell();

            //make middle FeedItem part stuff
            var middleCell = new FeedMiddleViewCell(RestClient, MediaPlayer, Pages.HOME);

            //make social stuff
            var socialCell = new FeedSocialViewCell(RestClient, Clipboard);


			//setup cell
			var mainStackLayout = new StackLayout()
            {

                Padding = new Thickness(0, 0, 0, IxrirexConstants.ToPixels(20)),
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children =
                {
                    topCell,
                    middleCell,
                    new StackLayout()
                    {
                        Padding = new Thickness(buttonPadding,0,buttonPadding,0),
                        Children =
                        {
                            TitleLabel,
                            socialCell
                        }

                    },
                    CellSeparator
                }

            };




			// Assigning View once here keeps the same view tree for the cell's lifetime; only the
			// bindings change with the context.
			View = mainStackLayout;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GC.Collect(); //We need to clean up the bitmap Objects not the Drawable
        }

        /// <summary>
        /// Does nothing unless the binding context is a FeedItem. Each call adds another
        /// SizeChanged handler. The item is captured at the time of the call, not when the event
        /// fires.
        /// </summary>
        protected void SetupCell(bool isRecycled)
        {
            var feedItem = this.BindingContext as FeedItem;
            if (feedItem != null)
            {

                View.SizeChanged += (sender, e) =>
                {
                    // With a poster height of 300, the view requests 300 and the parent list's
                    // RowHeight becomes 500. The height is cast to int before 200 is added.
                    View.HeightRequest = (feedItem.TrackPosterImageHeight);
                    (this.Parent as ListView).RowHeight = ((int)feedItem.TrackPosterImageHeight) + 200;

                };

            }

        }
    }

}
