/*
 * Shows a list of users bound to a Users property of the page's binding context, with a loading
 * indicator bound to IsBusy. Tapping a user writes that user's id into the shared REMOTE_USER_ID.
 * The page then builds a remote profile page through ViewFactory and pushes it onto the shared
 * navigation page. The id is already set when that page is created.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using static IXRIREX.IxrirexConstants;

namespace IXRIREX
{
    public class QuickLunchUsersPage : BaseView
    {

        IxrirexActivityIndicator LoadingIndicator =
            new IxrirexActivityIndicator(50)
            {
                IsVisible = true
            };

        public QuickLunchUsersPage()
        {
            // The indicator starts out visible. Once a binding context is set, this binding
            // replaces that value with the context's IsBusy.
            LoadingIndicator.SetBinding(IsVisibleProperty, "IsBusy");

            Padding = new Thickness(0);

            //---------------------------------------------
            var UsersList = new IxrirexListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = IXRIREX_LIGHT_GREY,
                HasUnevenRows = true,
                RowHeight = (int)ToPixels(155),
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(UsersFastViewCell)),
                HandleScroll = true,
                AllowsSelection = true
            };

            UsersList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Users");

            UsersList.ItemTapped += async (sender, e) =>
            {
                if (e == null)
                {
                    return;
                }

                REMOTE_USER_ID = (e.Item as User).Id;

                // When the tapped id equals USER_ID, REMOTE_USER_ID is set to an empty string, and
                // the same profile page is still pushed.
                if (REMOTE_USER_ID.Equals(USER_ID))
                {
                    REMOTE_USER_ID = "";
                }

                // The selection is cleared only after the push finishes, so the row stays
                // highlighted while the new page opens.
                await IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileRemotePageViewModel, Page>() as Page);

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
                    UsersList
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
