/*
 * Holds the tag that the hashtag page shows and the two commands its buttons bind to. Init only
 * ever replaces the tag with a non-null one. The back command pops the app navigation page. The
 * create command asks the user to choose between recording vocals and shooting video, then pushes
 * the matching page.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using TwinTechs.Controls;

namespace IXRIREX
{
    public class HashTagBeatViewModel : ViewModel
    {
        private Tag _selectedTag;
        public Tag SelectedTag
        {
            get
            {
                return _selectedTag;
            }
            set
            {
                SetProperty(ref _selectedTag, value);
            }
        }

		public HashTagBeatViewModel()
		{
		}

        /// <summary>
        /// A null argument leaves any tag that is already set in place, so the page keeps its
        /// current header.
        /// </summary>
        public void Init(Tag selectedItem)
        {
            if (selectedItem != null)
            {
                SelectedTag = selectedItem;
            }
        }

        public Command BackCommand
        {
            get
            {
                // Every read of this property builds a new Command, so a binding gets whichever
                // instance it read last.
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }

        public Command CreateProjectCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Any result other than the two option strings, including the Cancel text or a
                    // dismissal, matches neither branch below, so nothing is pushed.
                    string selection = await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayActionSheet(null, "Cancel", null, "Record Vocals", "Shoot Video");
                    if (!string.IsNullOrWhiteSpace(selection))
                    {
                        if (selection == "Record Vocals")
                        {
                            await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProjectSelectMusicViewModel, Page>(null) as Page);
                        }
                        else if (selection == "Shoot Video")
                        {
                            // The video page's view model is initialised with null before the page
                            // is pushed.
                            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage(((RecordVideoViewModel vm, Page v) =>
                            {
                                vm.Init(null);
                            })) as Page);
                        }
                    }
                });
            }
        }

		public override void OnViewAppearing()
		{
		}

		public override void OnViewDisappearing()
		{
		}
	}
}
