/*
 * View model with two bindable strings. The page title defaults to SEARCH and the track title
 * starts empty. SetProperty raises change notification when either is assigned.
 */
using Acr.UserDialogs;
using Xamarin.Forms;

using XLabs.Forms.Mvvm;
using XLabs.Forms;
using XLabs;

namespace IXRIREX
{
	public class SearchViewModel : ViewModel
	{
		private string _pageTitle = "SEARCH";
		public string PageTitle
		{
			get
			{
				return this._pageTitle;
			}
			set
			{
				SetProperty(ref _pageTitle, value);
			}
		}
		private string _TrackTitle = string.Empty;
		public string TrackTitle
		{
			get { return _TrackTitle; }
			set { SetProperty(ref _TrackTitle, value); }
		}

		public SearchViewModel()
		{
		}
	}
}
