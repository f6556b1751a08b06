/*
 * Shows one comment in a list as a row with the author's round picture and a label bound to the
 * comment's message. Each time the cell is bound to a new comment, it loads the author's picture
 * and, when the signed-in user wrote the comment, adds a Delete context action. Deleting goes
 * through the REST client, updates the comment counts on the enclosing comment page and removes
 * the comment from the list's collection. Tapping a hashtag or mention in the label opens the home
 * page filtered by that term, and any other link opens a profile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class CommentViewCell:ExtendedViewCell
    {
        IIxrirexRestClient RestClient;

        #region Members
        string ProfileName { get; set; }
        CircleImage ProfileImage { get; set; }
        IxrirexLabel Comment { get; set; }
        Comment Item { get; set; }
        #endregion

    
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not a Comment leaves Item null, and the cell then keeps whatever
            // picture and actions it already had.
            Item = BindingContext as Comment;
            if (Item != null)
            {

                // Falls back to the user's name only when the nickname is null, not when it is
                // empty.
                ProfileName = Item?.User?.NickName ?? Item?.User?.Name;
           

                if (Item?.User?.Picture != null)
                {
                    // The picture is cached for five minutes, so a changed profile picture can
                    // take up to that long to appear.
                    ProfileImage.Source = new UriImageSource()
                    {
                        Uri = new Uri(Item?.User?.Picture),
                        CachingEnabled = true,
                        CacheValidity = TimeSpan.FromMinutes(5)
                    };
                }


                MenuItem actionItem = new MenuItem { Text = "Delete", IsDestructive = true };
                // Binding to "." makes the command parameter the cell's own Comment, which the
                // click handler reads back as the item to delete.
                actionItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                actionItem.Clicked += async (sender, e) =>
                {
                    MenuItem item = (MenuItem)sender;
                    Comment deletedItem = (Comment)item.CommandParameter;

                    Comment resultComment = await RestClient.DeleteComment(deletedItem);

                    // Walks exactly five parents up from the cell to reach the CommentPage, so
                    // this cast depends on the cell staying at that depth in the page's view tree.
                    var p = (CommentPage)this.Parent.Parent.Parent.Parent.Parent;
                    // The server's returned count is copied to both the feed item and its original
                    // media so the two stay in step.
                    p.CurrentFeedItem.CommentsCount = resultComment.CommentCount;
                    p.CurrentFeedItem.OriginalMedia.Comments = resultComment.CommentCount;

                    (((IxrirexListView)this.Parent).ItemsSource as ObservableCollection<Comment>).Remove(deletedItem);

                    // Tells the comment page that its comments changed.
                    p.CommentModified = true;
                };
                // Only the author of the comment gets the Delete action.
                if  (IxrirexConstants.USER_ID.Equals(Item?.User?.Id))
                    ContextActions.Add(actionItem);
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            System.GC.Collect();
        }


        #region constructer
        public CommentViewCell()
        {
            RestClient = DependencyService.Get<IIxrirexRestClient>();
            ShowDisclousure = false;
            SeparatorPadding = new Thickness(5);
            ProfileImage = new CircleImage()
            {
                Source = "ProfileDefaultImage.jpg",
                WidthRequest = 50
            };

            Comment = new IxrirexLabel()
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width - 65,
                SecondaryTextColor = IxrirexConstants.IXRIREX_BLACK,
                IsLinkTextBold = true
            };

            Comment.SetBinding (IxrirexLabel.TextProperty, "Message");
            Comment.OnLinkClick += (object sender, TextChangedEventArgs args) =>
            {
                // For "#art" or "@sam" the first character is dropped and "art" or "sam" is sent
                // with the page change to HOME; any other text, including empty or whitespace
                // text, is sent unchanged as "goto-profile".
                if (!string.IsNullOrWhiteSpace(args.NewTextValue))
                    if (args.NewTextValue.StartsWith("#", StringComparison.Ordinal) || args.NewTextValue.StartsWith("@", StringComparison.Ordinal))
                        MessagingCenter.Send<MessagingPage, PageChangeEventArgs>(IxrirexConstants.MESSAGE_PAGE, "page-change",
                            new PageChangeEventArgs(Pages.HOME, Pages.HOME, null, null, null, null, args.NewTextValue.Substring(1)));
                    else
                        MessagingCenter.Send<MessagingPage,string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile",
                            args.NewTextValue);
                else
                    MessagingCenter.Send<MessagingPage,string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile",
                        args.NewTextValue);
            };

            StackLayout sl = new StackLayout()
            {
                Padding = new Thickness(5, 0, 0, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            sl.Children.Add(ProfileImage);
            sl.Children.Add(Comment);
            View = sl;

        }
        #endregion
    }

}
