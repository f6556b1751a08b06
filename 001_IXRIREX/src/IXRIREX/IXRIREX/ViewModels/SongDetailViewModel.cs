using System;
using System.Runtime.CompilerServices;
using IXRIREX;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Xml.Serialization;
using Rg.Plugins.Popup.Services;

namespace IXRIREX
{
    /// <summary>
    /// Song detail view model.
    /// For the 'SongDetailPage' That is the NowPlaying Audio view.
    /// </summary>
    public class SongDetailViewModel : ViewModel
    {

        #region Properties
        /// <summary>
        /// The song name.
        /// </summary>
        private string _songName = "CHIRPIN";
        /// <summary>
        /// The song sub name.
        /// </summary>
        private string _songSubName = "@sample_artist";
        /// <summary>
        /// Gets or sets the name of the song.
        /// </summary>
        /// <value>The name of the song.</value>
        public string SongName
        {
            // Until set, this returns the field's initial text, so the page shows that placeholder
            // before real data is assigned.
            get
            {
                return _songName;
            }
            set
            {
                // SetProperty raises the change notification that updates the bound NameLabel.
                SetProperty(ref _songName, value);
            }
        }
        /// <summary>
        /// Gets or sets the name of the song sub.
        /// </summary>
        /// <value>The name of the song sub.</value>
        public string SongSubName
        {
            get
            {
                return _songSubName;
            }
            set
            {
                // Notifies bindings such as NameSubLabel when the artist text changes.
                SetProperty(ref _songSubName, value);
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="T:IXRIREX.SongDetailViewModel"/> class.
        /// </summary>
        public SongDetailViewModel()
        {
            
        }

        /// <summary>
        /// Gets the back command.
        /// Pops the Page.
        /// </summary>
        /// <value>The back command.</value>
        public Command BackCommand
        {
            get
            {
                // Pops whatever page is on top of the shared navigation page, not necessarily this
                // view's own page.
                return new Command(async () =>
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                    });
            }
        }
        /// <summary>
        /// Gets the share command.
        /// Opens a SendMedia Popup for sharing the media.
        /// </summary>
        /// <value>The share command.</value>
        public Command ShareCommand
        {
            get
            {
                // A new popup with its own fresh view model is pushed on each tap. Failures are
                // discarded.
                return new Command(async () =>
                    {
                        try
                        {
                            await PopupNavigation.PushAsync(new SendMediaPopup()
                                {
                                    BindingContext = new SendMediaPopupViewModel()
                                }, true);
                        }
                        catch (Exception ex)
                        {
                        }
                    });
            }
        }
        /// <summary>
        /// Gets the create project command.
        /// Does nothing.
        /// </summary>
        /// <value>The create project command.</value>
        public Command CreateProjectCommand
        {
            get
            {
                return new Command(() =>
                    {
                    });
            }
        }
        /// <summary>
        /// Gets the view beat command.
        /// Shows the View of 'BeatDetailPage' when button is tapped.
        /// </summary>
        /// <value>The view beat command.</value>
        public Command ViewBeatCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Called before the push, so it cannot act on the page pushed below.
                    IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
                    // The factory initializer is null, so Init is never called. The new page's
                    // Item stays null and BuyNowCommand does nothing there.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<BeatsDetailViewModel, Page>(
                        null,
                        null) as Page);
                });
            }
        }
    }
}
