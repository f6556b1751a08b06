using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	/// <summary>
	/// The videos, one UserVideoViewCell each, loading more at the end of the list; from a video, GoToSongsPage opens its beat with the beat's songs.
	/// </summary>
	public class VideoDetailsPage : BaseView
	{
		public VideoDetailsPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			var videosListView = new IxrirexListView(ListViewCachingStrategy.RetainElement)
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(typeof(UserVideoViewCell)),
				AllowsSelection = false
			};
			videosListView.SetBinding(ListView.ItemsSourceProperty, "Videos");
			videosListView.ItemAppearing += async (sender, e) =>
			{
				var vm = (VideoDetailsViewModel)BindingContext;
				if (!vm.IsBusy && e.Item == vm.Videos.LastOrDefault())
				{
					await vm.LoadMore(false);
				}
			};

			Content = videosListView;
		}

		/// <summary>Opens the beat of a video (BeatsDetailPage, which shows the beat's songs).</summary>
		public static async Task GoToSongsPage(FeedItem item)
		{
			if (IxrirexConstants.IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(BeatsDetailPage))
			{
				return;
			}
			IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
			await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, page) => vm.Item = item) as Page);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}
	}
}
