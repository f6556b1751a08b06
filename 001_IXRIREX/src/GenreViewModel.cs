/*
 * Holds the Channel bound to the genre page and exposes back and create-project commands that
 * navigate on the app-wide navigation page.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using TwinTechs.Example;

namespace IXRIREX
{
	public class GenreViewModel : ViewModel
	{
		private Channel _item;
		public Channel Item
		{
			get {
				return _item;
			}
			set {
				// SetProperty raises change notification, so bindings such as Item.Master and
				// Item.Image refresh.
				SetProperty (ref _item, value);

			}
		}

		public GenreViewModel() { }

		public void Init(Channel item)
		{
			Item = item;
		}

		public Command BackCommand
		{
			get
			{
				// Each read builds a new Command; running it pops the top page.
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
					// Cancel, or any text other than the two options, ends the command without
					// navigating.
					var selection = await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayActionSheet(null, "Cancel", null, "Record Vocals", "Shoot Video");
					if (!string.IsNullOrWhiteSpace(selection))
					{
						if (selection == "Record Vocals")
						{
							await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProjectSelectMusicViewModel, Page>() as Page);
						} 
						else if (selection == "Shoot Video")
						{
							await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<RecordVideoViewModel, Page>((vm, v) => { vm.Init(null);
							}) as Page);
						}
					}
				});
			}
		}
	}
}
