/*
 * Builds one row of a project editor for a single ProjectPart that is expected as the
 * BindingContext. The title is bound to Title, and both the card background and the headphone tint
 * are bound to Color. The volume toggle and the slider write Muted and Volume straight back to
 * that part. The more and crop buttons pass the part to the MoreCommand and CropCommand
 * properties, which callers can bind. Three more bindable properties push values into private
 * child controls through static change callbacks. Those callbacks work because the constructor
 * creates every child control.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.CrossPlatformTintedImage.Abstractions;

namespace IXRIREX
{
   public class EditProjectControlsViewCell : ContentView
    {
		/// <summary>
		/// Run with the row's ProjectPart when the crop button is tapped. If it is left null, the
		/// tap does nothing.
		/// </summary>
		public static BindableProperty CropCommandProperty = BindableProperty.Create("CropCommand", typeof(Command<ProjectPart>), typeof(EditProjectControlsViewCell), null, BindingMode.OneWay, null, null, null, null);
		public Command<ProjectPart> CropCommand
		{
			get { return (Command<ProjectPart>)GetValue(CropCommandProperty); }
			set { SetValue(CropCommandProperty, value); }
		}

		/// <summary>
		/// Run with the row's ProjectPart when the more button is tapped. If it is left null, the
		/// tap does nothing.
		/// </summary>
		public static BindableProperty MoreCommandProperty = BindableProperty.Create("MoreCommand", typeof(Command<ProjectPart>), typeof(EditProjectControlsViewCell), null, BindingMode.OneWay, null, null, null, null);
		public Command<ProjectPart> MoreCommand
		{
			get { return (Command<ProjectPart>)GetValue(MoreCommandProperty); }
			set { SetValue(MoreCommandProperty, value); }
		}

		public static BindableProperty VolumeButtonImageProperty = BindableProperty.Create("VolumeButtonImage", typeof(string), typeof(EditProjectControlsViewCell), null, BindingMode.OneWay, null, VolumeImageChanged, null);
		public string VolumeButtonImage
		{
			get { return (string)GetValue(VolumeButtonImageProperty); }
			set { SetValue(VolumeButtonImageProperty, value); }
		}

		/// <summary>
		/// Copies a new image source onto the volume toggle. Null or empty values are skipped, so
		/// setting "" keeps whatever icon the toggle already shows.
		/// </summary>
		static void VolumeImageChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ctrl = bindable as EditProjectControlsViewCell;
			if (!string.IsNullOrEmpty((string)newValue))
				ctrl.recordingVolumeImage.Source = (string)newValue;
		}

		public static BindableProperty RecordingImageProperty = BindableProperty.Create("RecordingImage", typeof(string), typeof(EditProjectControlsViewCell), null, BindingMode.OneWay, null, RecordingImageChanged, null, null);
		public string RecordingImage
		{
			get { return (string)GetValue(RecordingImageProperty); }
			set { SetValue(RecordingImageProperty, value); }
		}

		/// <summary>
		/// Replaces the headphone icon's source. As with the volume image, null or empty values
		/// leave the current icon in place.
		/// </summary>
		static void RecordingImageChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ctrl = bindable as EditProjectControlsViewCell;
			if (!string.IsNullOrEmpty((string)newValue))
				ctrl.voiceImage.Source = (string)newValue;
		}

		/// <summary>
		/// Its default of false matches the crop button's starting IsVisible of false. Until
		/// something sets this to true, the crop button stays hidden.
		/// </summary>
		public static BindableProperty CropImageVisibilityProperty = BindableProperty.Create("CropImageVisibility", typeof(bool), typeof(EditProjectControlsViewCell), false, BindingMode.TwoWay, null, CropVisibilityChanged, null, null);
		public bool CropImageVisibility
		{
			get { return (bool)GetValue(CropImageVisibilityProperty); }
			set { SetValue(CropImageVisibilityProperty, value); }
		}

		/// <summary>
		/// Copies the value onto the crop button's IsVisible, so showing and hiding go only through
		/// this property.
		/// </summary>
		static void CropVisibilityChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as EditProjectControlsViewCell).cropRecordingImage.IsVisible = (bool)newValue;
		}

		/// <summary>
		/// These child controls are kept as properties so that the static change callbacks above
		/// can reach them through the cell instance.
		/// </summary>
		SvgCachedImageButton recordingVolumeImage { get; set; }
		TintedImage voiceImage { get; set; }
		XLabs.Forms.Controls.ImageButton cropRecordingImage { get; set; }
		public EditProjectControlsViewCell()
		{
			Label PartNumber = new Label()
			{
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				Opacity = .6,
				Text = "S",
				VerticalOptions = LayoutOptions.Center
			};

			Label TitleLabel = new Label()
			{
				FontSize = 13,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(0, 0, 15, 0),
			};
			// Shows the part's Title right-aligned. The 15-unit right margin keeps long titles,
			// cut off at the tail, clear of the frame edge.
			TitleLabel.SetBinding(Label.TextProperty, "Title");

			// The toggle starts in its on state with the white volume icon. Each dictionary maps
			// the SVG's white fill to the colour used for that state, so the off state draws the
			// mute icon in another colour.
			recordingVolumeImage = new SvgCachedImageButton
			{
				HeightRequest = IxrirexConstants.ToPixelsFloat(50),
				WidthRequest = IxrirexConstants.ToPixelsFloat(50),
				Source = new SvgImageSource(IxrirexConstants.VolumeIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.White) } }),
				OffSvg = new SvgImageSource(IxrirexConstants.VolumeMuteIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", "#00527d" } }),
				OnSvg = new SvgImageSource(IxrirexConstants.VolumeIcon, 0, 0, true, new Dictionary<string, string>() { { "#ffffff", IxrirexConstants.GetHexString(Color.White) } }),
				IsOn = true,
				VerticalOptions = LayoutOptions.Center,
				Opacity = .7,
			};
			// Muted is set to the inverse of IsOn as read inside the handler. For example, IsOn
			// true gives Muted false, and IsOn false gives Muted true.
			recordingVolumeImage.Clicked += (sender, e) =>
			{
				(BindingContext as ProjectPart).Muted = !recordingVolumeImage.IsOn;
			};

			// The range runs from 0 to 1 and starts at 1. The starting value is not read from the
			// part, so the slider starts at 1 whatever Volume the part already holds.
			ColorSlider slider = new ColorSlider()
			{
				BarColor = Color.White,
				BarBackColor = Color.White,
				MinimumHeightRequest = IxrirexConstants.ToPixelsFloat(10),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Maximum = 1,
				Minimum = 0,
				Value = 1,
			};

			// Each move writes the new value straight to the part. Dragging to the middle sets
			// Volume to 0.5.
			slider.ValueChanged += (sender, e) =>
			{
				(BindingContext as ProjectPart).Volume = e.NewValue;
			};

			var More = new XLabs.Forms.Controls.ImageButton();
			More.HeightRequest = IxrirexConstants.ToPixelsFloat(50);
			More.WidthRequest = IxrirexConstants.ToPixelsFloat(50);
			More.Source = "More_Filled.png";
			More.VerticalOptions = LayoutOptions.Center;
			More.Clicked += (sender, e) =>
			{
				// The button inherits the cell's BindingContext, so the same ProjectPart goes to
				// the command. Any context that is not a ProjectPart arrives as null.
				if (MoreCommand != null) MoreCommand.Execute((sender as View).BindingContext as ProjectPart);
			};

			cropRecordingImage = new XLabs.Forms.Controls.ImageButton();
			cropRecordingImage.HeightRequest = IxrirexConstants.ToPixelsFloat(50);
			cropRecordingImage.WidthRequest = IxrirexConstants.ToPixelsFloat(50);
			cropRecordingImage.Source = "blue_crop.png";
			cropRecordingImage.VerticalOptions = LayoutOptions.Center;
			cropRecordingImage.IsVisible = false;
			cropRecordingImage.Opacity = .7;
			// Works like the more button but runs CropCommand instead.
			cropRecordingImage.Clicked += (sender, e) =>
			{
				if (CropCommand != null) CropCommand.Execute((sender as View).BindingContext as ProjectPart);
			};

			voiceImage = new TintedImage()
			{
				HeightRequest = IxrirexConstants.ToPixelsFloat(50),
				WidthRequest = IxrirexConstants.ToPixelsFloat(50),
				Source = IxrirexConstants.BlueHeadphoneIcon,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// The tint follows the part's Color, matching the frame background bound below.
			voiceImage.SetBinding(TintedImage.TintColorProperty, "Color");

			// There are three stacked rows: the title, then the part label with the volume toggle
			// and crop button, then the slider beside the more button.
			StackLayout secondLayer = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Orientation = StackOrientation.Vertical,
				Children = {
					TitleLabel,
					new StackLayout() {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 10,
						Orientation = StackOrientation.Horizontal,
						Children = { PartNumber, recordingVolumeImage, cropRecordingImage},
						Margin = new Thickness(0,2,0,0)
					},
					new StackLayout() {
						Spacing = 10,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = {slider, More}
					}
				}
			};

			Frame mainFrame = new Frame()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HasShadow = false,
				Padding = new Thickness(15, 7, 15, 7),
				OutlineColor = IxrirexConstants.IXRIREX_MID_GREY,
				Content = secondLayer,
				CornerRadius = 10,
			};
			// The card takes the part's Color, so every row's colour follows its own part.
			mainFrame.SetBinding(Frame.BackgroundColorProperty, "Color");

			BoxView bottomLine = new BoxView()
			{
				HeightRequest = 2,
				BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY
			};

			// The coloured card and the headphone icon sit side by side, with the 2-unit grey
			// separator line underneath.
			this.Content = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0,
				Children = {
					new StackLayout()
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Center,
						Spacing = 10,
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(10, 5, 10, 5),
						Children = { mainFrame, voiceImage }
					},
					bottomLine
				}
			};
		}
    }
}
