/*
 * Holds the users the send popup lists, each with an observable IsSelected flag that the popup
 * reads to build its recipient summary.
 */
using System.Collections.ObjectModel;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class ShareMediaUserModel : User
	{
		bool _IsSelected;
		public bool IsSelected 
		{ 
			get { return _IsSelected; } 
			set 
			{
				SetProperty (ref _IsSelected, value);
			}
		}
	}

	public class SendMediaPopupViewModel : ViewModel
	{
		public ObservableCollection<ShareMediaUserModel> UsersList 
		{ 
			get { return _UsersList; } 
			set { SetProperty (ref _UsersList, value); }
		}
		ObservableCollection<ShareMediaUserModel> _UsersList = new ObservableCollection<ShareMediaUserModel>();

		public SendMediaPopupViewModel ()
		{
			// Replaces the empty initial collection through SetProperty, so bound views are
			// notified.
			UsersList = IxrirexConstants.GetUsers ();
		}
	}
}
