/*
 * Shows a list of tags bound to a Tags property of the page's binding context, with a loading
 * indicator above it. Tapping a tag does four things: it sets the shared playing type to Tag,
 * selects the first main menu entry, picks a new random TAGS_RND value, and broadcasts the tag
 * under the ixrirex-tag-item key. Whoever subscribes to that message then acts on the tag.
 */
using System.Linq;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using static IXRIREX.IxrirexConstants;

namespace IXRIREX
{
    public class QuickLunchTagsPage : BaseView
    {

        private readonly IxrirexActivityIndicator LoadingIndicator =
            new IxrirexActivityIndicator(50)
            {
                IsVisible = true
            };

        public QuickLunchTagsPage()
        {
            // The indicator starts out visible. Once a binding context is set, this binding
            // replaces that value with the context's IsBusy.
            LoadingIndicator.SetBinding(IsVisibleProperty, "IsBusy");

            Padding = new Thickness(0);

            //---------------------------------------------
            var TagsList = new IxrirexListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = IXRIREX_LIGHT_GREY,
                HasUnevenRows = true,
                RowHeight = (int)ToPixels(144),
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(TagFastViewCell)),
                HandleScroll = true,
                AllowsSelection = true
            };

            TagsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Tags");

            TagsList.ItemTapped += (sender, e) =>
            {
                if (e == null)
                {
                    return;
                }

                // If the tapped item is not a Tag, tag is null, and the null is still sent in the
                // message below.
                var tag = (e.Item as Tag);

                CURRENT_PLAYING_TYPE = NowPlayingType.Tag;

                // The first entry of the main menus collection is selected before the message is
                // sent.
                IxrirexMainPage.menuPage.Menu.SelectedItem = IxrirexMainPage.menus.ElementAt(0);

                // Next(0, 10) returns a value from 0 to 9, so TAGS_RND is always a one-digit
                // string, for example "7".
                TAGS_RND = RND.Next(0, 10).ToString();

                MessagingCenter.Send(MESSAGE_PAGE, "ixrirex-tag-item", tag);

                ((ListView)sender).SelectedItem = null;
            };
            //---------------------------------------------
            var panel = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    LoadingIndicator,
                    TagsList
                }
            };

            Content = panel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection every time the page is hidden.
            System.GC.Collect();
        }
    }
}
