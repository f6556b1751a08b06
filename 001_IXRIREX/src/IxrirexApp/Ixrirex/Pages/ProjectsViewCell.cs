/*
 * Builds a tile for one project: a square image inside a frame with a green outline, with the bold
 * title below it, all in a white stack 100 units wide. The image source comes from the bound
 * ProjectImage through a file-to-URL converter. Placeholders show while the image loads or if it
 * fails.
 */
using System;
using XLabs.Ioc;
using XLabs;
using System.Net.Security;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

using FFImageLoading;
using FFImageLoading.Transformations;


namespace IXRIREX
{
	public class ProjectsViewCell : ContentView
	{
		public ProjectsViewCell()
		{

			var projectImage = new FFImageLoading.Forms.CachedImage {
				LoadingPlaceholder = "loading.jpg",
				ErrorPlaceholder = "not_found.jpg",
				Aspect = Aspect.AspectFill,
				VerticalOptions = LayoutOptions.FillAndExpand, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// The converter turns the bound ProjectImage value into a source that CachedImage can
			// load.
			projectImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,"ProjectImage",converter :new IXRIREX.Converter.IxrirexFileToImageUrlConverter ());
			var frame = new Frame {OutlineColor = IxrirexConstants.IXRIREX_GREEN, HorizontalOptions = LayoutOptions.FillAndExpand, HasShadow = false, CornerRadius = 0, Padding = 0, MinimumWidthRequest = 80, MinimumHeightRequest = 80 };
			frame.Content = projectImage;
			var title = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center , TextColor = IxrirexConstants.IXRIREX_MID_GREY,FontSize = 12, FontAttributes = FontAttributes.Bold,LineBreakMode = LineBreakMode.WordWrap};
			title.SetBinding (Label.TextProperty, "Title");
			var userStackLayout = new StackLayout ();
			userStackLayout.VerticalOptions = LayoutOptions.Center;
			userStackLayout.HorizontalOptions = LayoutOptions.Center;
			userStackLayout.Margin = 10;
			userStackLayout.BackgroundColor = Color.White;

			userStackLayout.WidthRequest = 100;
			userStackLayout.Children.Add (frame);
			userStackLayout.Children.Add (title);
			// The frame's height follows its width through this handler, which keeps the image
			// square.
			frame.PropertyChanged += ProjectCellPropertyChanged;
			this.Content = userStackLayout;


		}

		void ProjectCellPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only width changes matter. A frame laid out 80 wide gets HeightRequest 80, which
			// triggers a new layout pass.
			if (e.PropertyName == "Width") {
				((Frame)sender).HeightRequest = ((Frame)sender).Width;
			}
		}
	}
}
