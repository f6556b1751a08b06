/*
 * Shows the comments for one feed item and lets the user post a new one. The constructor builds a
 * header with a back button, a list bound to an observable collection, and an entry beside a send
 * button. Every time the page appears, the comments are fetched from the REST client, replacing
 * the collection and resyncing the item's comment counts. AddComment saves through the same
 * client, appends the saved comment and sets CommentModified, which OnDisappearing checks before
 * broadcasting the updated feed item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TwinTechs.Example;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX
{
    public class CommentPage : BaseView, IAnimationPage
    {

        IxrirexIconButton BackButton { get; set; }
        CustomEntry CommentEditor { get; set; }

        /// <summary>
        /// Replaced wholesale on each Appearing, so AddComment appends to whichever collection was
        /// loaded most recently.
        /// </summary>
        ObservableCollection<Comment> Comments
		{
			get;
			set;
		}

        /// <summary>
        /// A short fade with subtype FromRight, created once and exposed through IAnimationPage.
        /// </summary>
        public IPageAnimation PageAnimation { get; } =
           new FadePageAnimation {Duration= AnimationDuration.Short, Subtype= AnimationSubtype.FromRight };

        
        HybridWebView WebListView { get; set; }
        public FeedItem CurrentFeedItem { get; set; }

        /// <summary>
        /// Becomes true once a comment has been saved, and OnDisappearing reads it to decide
        /// whether to broadcast.
        /// </summary>
        public bool CommentModified { get; set; }

        /// <summary>
        /// Resolved from DependencyService when the page is constructed, then used to fetch
        /// comments, load user metadata and save comments.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public CommentPage(FeedItem feedItem)
        {
            this.BackgroundColor = IxrirexConstants.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);
            Padding = new Thickness(0, 0, 0, 0);

            CurrentFeedItem = feedItem;

            // OnPlatform takes values for iOS, Android and Windows Phone in that order, so only
            // Android pulls the button 10 units outward on each side.
            BackButton = new IxrirexIconButton()
            {
                IconFontName = "Ionicons",
                Icon = "\uF2CA",
                IconColor = IxrirexConstants.IXRIREX_BLACK,
                IconSize = 35,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = Device.OnPlatform(new Thickness(0), new Thickness(-10, 0, -10, 0), new Thickness(0)),
            };
            // Pops from the app-wide navigation page held in IxrirexConstants rather than from
            // this page's own Navigation.
            BackButton.Clicked += async delegate
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
            };



            Xamarin.Forms.Label TitleLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Text = "COMMENTS",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // An invisible twin of the title with the same text and font, used only as an anchor
            // whose width can be measured for centring.
            Label ClearTitleLabel = new Label 
            {
                FontSize = 18,
                Opacity = 0,
                FontAttributes = FontAttributes.Bold,
                Text = "COMMENTS",
            };

            // header
            RelativeLayout header = new RelativeLayout
            {
                Padding = new Xamarin.Forms.Thickness(0,IxrirexConstants.ToPixels(38), 0, 0),
                HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
            };

            // Places the invisible label's left edge at the parent's horizontal midpoint.
            header.Children.Add(ClearTitleLabel,
                                         Constraint.RelativeToParent((parent) => { return parent.Width / 2; }),
                                         Constraint.RelativeToParent((parent) =>
                                         {
                                             return parent.Height / 2; //center the text
                                         }));
            // Shifting the visible title left by half the twin's width centres it. For example,
            // with a parent 400 wide and a twin 100 wide, the twin sits at X 200 and the title at
            // X 150, so it spans 150 to 250. Y is a fixed 30.
            header.Children.Add(TitleLabel,
                                    Constraint.RelativeToView(ClearTitleLabel, (parent, sibling) =>
                                    {
                                        return sibling.X - sibling.Width / 2;
                                    }), Constraint.Constant(30));

            // Placed at X 5, with Y matching the header's top padding.
            header.Children.Add(this.BackButton,
                                    Constraint.Constant(5),
                                    Constraint.Constant(IxrirexConstants.ToPixels(38)));

  
            // Starts empty so the list has a source before the first fetch finishes.
            Comments = new ObservableCollection<Comment>() ;
            IxrirexListView listView = new IxrirexListView(ListViewCachingStrategy.RetainElement)
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemsSource = Comments,
                IsPullToRefreshEnabled = false,
                SeparatorColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                ItemTemplate = new DataTemplate(typeof(CommentViewCell))
            };
            // Clears the selection after each tap so rows never stay highlighted.
            listView.ItemTapped += (sender, e) =>
            {
                if (e == null)
                    return; // has been set to null, do not 'process' tapped event
                ((ListView)sender).SelectedItem = null; // de-select the row
            };

            CustomButton sendButton = new CustomButton
            {
                Text = "Send",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                AndroidWrapText = true,
                BackgroundColor = Color.Transparent,
                Margin = Device.OnPlatform(new Thickness(0), new Thickness(-10, 0, -10, 0), new Thickness(0)),
            };
            // The Send button and the entry's Completed event both route to AddComment.
            sendButton.Clicked += async (object sender, EventArgs e) => {
                await AddComment(feedItem);
            };
            CommentEditor = new CustomEntry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray.AddLuminosity(.45)
            };
            CommentEditor.Completed += async (object sender, EventArgs e) => {
                await AddComment(feedItem);
            };
            // Sized as screen height minus the top and bottom bars plus 10. For example, a screen
            // 640 high with bars of 60 and 50 gives 540.
            StackLayout insideContent =  new StackLayout()
            {
                HeightRequest = AppHelper.ScreenSize.Height - IxrirexConstants.TOP_BAR_HEIGHT - IxrirexConstants.BOTTOM_BAR_HEIGHT + 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    listView,
                    new StackLayout {
                        Padding = new Thickness(0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            CommentEditor,
                            sendButton
                        }
                    }
                }
            };
            ScrollView scrollView = new ScrollView
            {
                Padding = new Thickness(5),
                Content = insideContent
            };

            // Read before layout has run. The Appearing handler refreshes it, and both focus
            // handlers read whatever value the closure holds when their timer fires.
            double CurrentHeight = insideContent.Height;
            // After 500 ms the content height shrinks by the current scroll offset and the list
            // scrolls to the last comment. Returning false makes the timer fire only once.
            CommentEditor.Focused += (sender, e) => {
            	Device.StartTimer(TimeSpan.FromMilliseconds(500), () => {
                    insideContent.HeightRequest = CurrentHeight - scrollView.ScrollY;
                    listView.ScrollTo(Comments.LastOrDefault(), ScrollToPosition.Start, true);
                    return false;
            	});
            };
            // Applies the same delayed height adjustment when focus is lost, without scrolling the
            // list.
            CommentEditor.Unfocused += (sender, e) => {
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    insideContent.HeightRequest = CurrentHeight - scrollView.ScrollY;
                    return false;
                });
            };
            
            StackLayout Internalcontent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    header,
                    new BoxView { HeightRequest = 2, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY , HorizontalOptions = LayoutOptions.FillAndExpand}, //has to be 2 otherwise it is hidden behind features bar
                    scrollView
                }
            };



            Content = Internalcontent;
            // Runs on every appearance, so returning to the page reloads the list from the server
            // and overwrites both comment counts with the fetched count. Each comment is linked
            // back to the feed item, and a screen event tagged page=comment is sent through
            // MessagingCenter.
            this.Appearing += async (sender, e) =>
            {
                Comments = await RestClient.GetComments(feedItem.FeedItemId);
                feedItem.CommentsCount = Comments.Count;
                feedItem.OriginalMedia.Comments = Comments.Count;
                foreach (Comment comment in Comments)
                {
                    comment.Feed = feedItem;
                }
                listView.ItemsSource = Comments;
                // Refreshed here so later focus adjustments start from this height rather than the
                // constructor-time value.
                CurrentHeight = insideContent.Height;

                MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent() { 
                    EventType = IxrirexMixEventType.Screen,
                    Properties = new Dictionary<string, object>{
                        {"page", "comment"}
                    }
                });
            };
            
        }


        private async Task AddComment(FeedItem f)
        {
            if (CommentEditor.Text != null && CommentEditor.Text.Length > 0)
            {
                User u = await this.RestClient.GetUserMeta(IxrirexConstants.USER_ID);
                Comment c = new Comment()
                {
                    MediaId = f.FeedItemId,
                    User = u,
                    Message = "@" + (u?.NickName?.Replace(' ', '-') ?? u?.Name?.Replace(' ', '-'))
                              + "|" + u?.Id + " " + CommentEditor.Text
                };

                // The server's returned comment replaces the local one, and its CommentCount then
                // drives both counts on the feed item.
                c = await this.RestClient.SaveComment(c);
                Comments.Add(c);

                // Cleared only after a successful save, so the text stays in the entry if the save
                // throws.
                CommentEditor.Text = "";
                f.CommentsCount = c.CommentCount;
                f.OriginalMedia.Comments = c.CommentCount;
                CommentModified = true;
            }
        }

        /// <summary>
        /// Empty hooks required by IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Sends the current feed item under SONG_COMMENT_ADDED only when a comment was saved
        /// during this visit, so subscribers can update their copy of the item.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //// Manually trigger the garbage collector
            GC.Collect();

            //  If they made changes to the comments, update the feed items comments in memory
            if (CommentModified)
            {
                MessagingCenter.Send<MessagingPage, FeedItem>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.SONG_COMMENT_ADDED, this.CurrentFeedItem);
            }
        }
     }
}
