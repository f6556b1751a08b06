/*
 * Holds one FeedItem for a beat detail view and gives commands that use it. These commands go
 * back, start a project from the beat, open its purchase link, or show a share popup. Init must
 * run before the commands that read Item. When the view appears after returning from
 * ProjectTrimBeatPage with a selection made, it also pushes an EditRecording page for the same
 * item.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using IXRIREX;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Xml.Serialization;
using Rg.Plugins.Popup.Services;

namespace IXRIREX
{
    /// <summary>
    /// Beats detail view model.
    /// </summary>
    public class BeatsDetailViewModel : ViewModel
    {
        /// <summary>
        /// Setting the item through SetProperty raises the change notification that bindings use.
        /// </summary>
        private FeedItem _item;
        public FeedItem Item
        {
            get
            {
                return _item;
            }
            set
            {
                SetProperty(ref _item, value);
            }
        }

        public BeatsDetailViewModel()
        {
        }

        /// <summary>
        /// Called by the page factory's init callback to supply the beat this view model shows.
        /// </summary>
        public void Init(FeedItem item)
        {
            this.Item = item;
        }

        /// <summary>
        /// Each read of a command property builds a new Command instance.
        /// </summary>
        public Command BackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }
		/// <summary>
        /// Displays the "Create Project Page"
        /// Command used for creating a new project from a selected beat.
		/// </summary>
		/// <value>The create project command.</value>
        public Command CreateProjectCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The trim page's view model is initialised with this view model's current
                    // Item.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProjectTrimBeatViewModel, Page>(
                            (vm, v) =>
                            {
                                vm.Init(Item);
                            }) as Page);
                });
            }
        }

        /// <summary>
        /// Displays Website for Purchase of the beat.
        /// </summary>
        /// <value>The buy now command.</value>
        public Command BuyNowCommand
        {
            get
            {
                return new Command(() =>
                    {
                        Uri buyUri;
                        // The link opens only when an item exists and its purchase URL parses as
                        // an absolute URI. Anything else does nothing.
                        if (Item != null && Uri.TryCreate(Item.BuyItUrl, UriKind.Absolute, out buyUri))
                            Device.OpenUri(buyUri);
                    });
            }
        }

        /// <summary>
        /// Displays ShareDialog for sharing a beat
        /// </summary>
        /// <value>The show share dialog command.</value>
        public Command ShowShareDialogCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Exceptions from showing the popup are caught and not passed on.
                        await PopupNavigation.PushAsync(new SendMediaPopup() { BindingContext = new SendMediaPopupViewModel() }, true);
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
        }

        public override void OnViewAppearing()
        {
            // The navigation check and any push run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
				// The edit-recording page is pushed only when the page shown before was
				// ProjectTrimBeatPage and a recording selection is set.
				if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&
					IxrirexConstants.SELECTED_FOR_RECORDING != null)
				{
					var pp = ViewFactory.CreatePage<ProjectsViewModel, Page>(
							null,
							null);
					var RecordingsPage = ViewFactory.CreatePage<EditRecordingViewModel, Page>(
							(vm, v) =>
							{
								vm.Init(Item, null);
							}) as Page;
					// The new page is pushed only if the navigation stack does not already hold
					// that page instance.
					if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(RecordingsPage))
						await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(RecordingsPage);
				}
            });
        }

        public override void OnViewDisappearing()
        {
        }
    }
}
