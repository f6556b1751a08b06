/*
 * Backs the setup page with three commands: go back by popping the shared navigation page, open
 * the recording editor with no selected track, or open the platform share sheet with a fixed
 * invite message. Each property getter builds a new Command on every read.
 */
using System;

using XLabs.Forms.Mvvm;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Acr.UserDialogs;

using Xamarin.Forms;
using XLabs;

namespace IXRIREX
{
	public class ProjectsSetupViewModel : ViewModel
	{
		public ProjectsSetupViewModel ()
		{
		}

		public Command BackCommand {
			get { 
				return new Command (async delegate() {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}


		public Command RecordAloneCommand {
			get { 
				return new Command (async delegate() {
					// The shared selection is cleared before the push, so the editor, initialised
					// with two nulls, starts without a chosen track.
					IxrirexConstants.SELECTED_FOR_RECORDING = null; 
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<EditRecordingViewModel,Page>( (vm,v) => { vm.Init(null,null); }) as Page);
				});
			}
		}


		public Command FeatureFriendCommand {
			get { 
				return new Command (() => {
					try {
						// Any exception from building or sending the share is caught and dropped,
						// and the page stays as it was.
						var msg = new ShareMessage {
							Text = "Hey, come rap on this 🔥🔥🔥 beat with me! http://bit.ly/rapstudio ",
							Title = "Instrumental.ly Rap Maker",
							Url = "http://bit.ly/rapstudio"
						};
						var result = CrossShare.Current.Share(msg);
					} catch (Exception) {
						
					}
				});
			}
		}




		public override void OnViewAppearing ()
		{
			
		}

		public override void OnViewDisappearing ()
		{
		}
	}
}
