/*
 * Builds a project-info editing screen in code. It has a header with a back button and a title, a
 * scrollable form with a title entry, a description editor and an image area with a camera button,
 * and a bottom bar with save-private and publish actions. Every action and every piece of data is
 * reached through bindings to named paths on the page's binding context, so the page itself keeps
 * no project state. The description editor shows a placeholder text that focus handlers put in and
 * take out, and a converter removes it before it reaches Project.Description. Appearing and
 * disappearing switch the parent navigation bar's text color between white and black.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;
using System.Collections.Generic;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Acr.UserDialogs;
using XLabs.Platform.Services.Media;
using System.IO.Compression;
using SkiaSharp;
using Rg.Plugins.Popup.Services;

using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;
using Plugin.MediaManager.Forms;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;

using Plugin.Connectivity;
using TwinTechs.Example;

using TwinTechs.Extensions;
using Plugin.CrossPlatformTintedImage.Abstractions;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms.PlatformConfiguration;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class ProjectInfoPage : BaseView, IAnimationPage
    {

        Button DoneButton { get; set; }

        CachedImage ProjectImage { get; set; }

        public ScrollView ContentScrollView { get; set; }

        public ContentView DoneButtonLayout { get; set; }


        /// <summary>
        /// Getter-only and set once per page instance; the page slides in from the bottom with the
        /// short animation duration.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation()
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

        public ProjectInfoPage()
        {
            // Declared outside the inner block so it can be used after it; every other control
            // below is local to that block and is reached later only through the layout tree or
            // the properties ContentScrollView and ProjectImage.
            StackLayout gbl;
            
            {
                BackgroundColor = IxrirexConstants.appBackgroundColor;
                NavigationPage.SetHasNavigationBar(this, false);                
                // Plain white strip, 38 units converted by ToPixels, placed above the real header
                // bar in the final stack.
                var headerbg = new StackLayout { Children = { }, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.ToPixels(38), BackgroundColor = Color.White };
                
                var headerqett = new Label { FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD, Text = "Project Info", FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = IxrirexConstants.IXRIREX_BLACK, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center };
                var qett = new StackLayout { Children = { headerqett }, Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
                var headerbackicon = new SvgCachedImage { Source = new SvgImageSource(IxrirexConstants.WHITEBACK, 0, 0, true, new Dictionary<string, string> { { "#fff", "#fffff" } }), HeightRequest = 20, WidthRequest = 20 };
                var BackName = new ContentViewButton { Content = headerbackicon, Padding = new Thickness(0, 10, 10, 10) };
                // ContentViewButton exposes its tap recognizer as tap, so the back action is
                // whatever the binding context provides as BackCommand.
                BackName.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

                // Three-part header row: the back button on the left, the centered title, and an
                // empty 30-by-40 ContentView on the right that sits opposite the back button.
                var headerback = new StackLayout { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT, BackgroundColor = Color.White, Children = { new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(IxrirexConstants.ToPixels(10), 0, 0, 0), Children = { BackName } }, new StackLayout { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { qett } }, new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, Padding = new Thickness(IxrirexConstants.ToPixels(10), 0, 0, 0), Children = { new ContentView { HeightRequest = 40, WidthRequest = 30 } } } } };
                var go = new Label { Text = "Select Project Image", FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, FontFamily = IxrirexConstants.HELVETICA_NEUI };
                var ImageBack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = {  go } };
                // The "Select Project Image" prompt is shown or hidden by the binding context's
                // ShowImageText value, not by whether an image is loaded.
                ImageBack.SetBinding(StackLayout.IsVisibleProperty, "ShowImageText");
                var ProjectImageFrame = new CustomFrame()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasBorder = true,
                    BorderWidth = 2,
                    HeightRequest = 200,
                    Radius = 0,
                    HasShadow = false,
                    BorderColor = IxrirexConstants.IXRIREX_MID_GREY,
                    Padding = 0,
                    Content = ProjectImage = new CachedImage()
                    {
                        HeightRequest = 180,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        LoadingPlaceholder = "loading.jpg",
                        ErrorPlaceholder = "not_found.jpg",                       
                        Aspect = Aspect.AspectFill
                    },
                    BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY
                };
                // Two-way, so a source set either by the view model or on the control is reflected
                // on the other side; the loading and error placeholders cover the time before a
                // source resolves and a source that fails.
                ProjectImage.SetBinding(CachedImage.SourceProperty, "ProjectImage", BindingMode.TwoWay);

                var uploadimage = new SvgCachedImageButton { Margin = 7, HeightRequest = 30, WidthRequest = 30, Source = IxrirexConstants.CameraFilledIcon };
                // The camera button only raises SelectImageCommand; choosing the image and setting
                // ProjectImage happen in the binding context.
                uploadimage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SelectImageCommand");
                var ImagePicker = new Frame
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    CornerRadius = 5,
                    BackgroundColor = Color.Black.MultiplyAlpha(0.6),
                    Margin = new Thickness(0,0,1,1),
                    Padding=0,
                    HasShadow=false,
                    Content = uploadimage,
                };

                var ProjectTitle = new CustomEntry { HasBorder = false, TextColor = Color.Black, PlaceholderColor = Color.Black, Placeholder = "Enter Project Title", PlaceholderTextColor = Color.Black, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI, Margin = new Thickness(15, 5, 15, 5) };
                // Two-way binding through a nested path, so edits go straight into the Title of
                // the current Project object.
                ProjectTitle.SetBinding(Entry.TextProperty, "Project.Title", BindingMode.TwoWay);

                IxrirexEditor ProjectDescriotionEditor = new IxrirexEditor
                {
                    TextColor = IxrirexConstants.IXRIREX_BLACK,
                    HeightRequest = 50,
                    FontFamily = IxrirexConstants.HELVETICA_NEUI,
                    FontSize = 14,
                    Margin = new Thickness(10, 7, 10, 7)
                };
                // On losing focus, an empty or whitespace-only description is replaced by the
                // placeholder text, so the editor never looks blank.
                ProjectDescriotionEditor.Unfocused += delegate { if (string.IsNullOrWhiteSpace(ProjectDescriotionEditor.Text)) { ProjectDescriotionEditor.Text = "Description with hashtags"; } };
                // On gaining focus, the text is cleared only if it is exactly the placeholder, so
                // real user text starting with the same words is kept.
                ProjectDescriotionEditor.Focused += delegate { if (!string.IsNullOrWhiteSpace(ProjectDescriotionEditor.Text) && ProjectDescriotionEditor.Text.Equals("Description with hashtags")) {ProjectDescriotionEditor.Text = "";} };
                // The converter's ConvertBack turns the placeholder into an empty string. The view
                // model therefore receives "" and not the placeholder when the unfocus handler
                // writes it into the editor.
                ProjectDescriotionEditor.SetBinding(Editor.TextProperty, "Project.Description", BindingMode.TwoWay, new DescriptionPlaceholderConverter());

                // All three children sit in row 0, column 0 and are stacked in the order added:
                // the framed image at the bottom, the prompt label over it, and the camera button
                // on top, which is held to the lower-right corner by its End options.
                var newbackg = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 10, 0, 0),
                    Children = {
                        { ProjectImageFrame, 0, 0 },
                        { ImageBack,0,0 },
                        { ImagePicker ,0,0},
                    },
                };
                var LockIcon = new SvgCachedImageButton { Source = IxrirexConstants.LockWhiteIcon, HeightRequest = IxrirexConstants.ToPixelsFloat(30), WidthRequest = IxrirexConstants.ToPixelsFloat(30), HorizontalOptions = LayoutOptions.Center };
                // The lock icon and the "Save Private" button next to it both raise
                // SaveProjectInfoCommand, so tapping either one does the same thing.
                LockIcon.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SaveProjectInfoCommand");
                var SaveProject = new CustomButton { Text = "Save Private", TextColor = Color.White, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD, BorderRadius = 0, HorizontalContentAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, AndroidWrapText = true };
                SaveProject.SetBinding(CustomButton.CommandProperty, "SaveProjectInfoCommand");
                var PublishIcon = new SvgCachedImageButton { Source = IxrirexConstants.UploadWhiteIcon, HeightRequest = IxrirexConstants.ToPixelsFloat(80), WidthRequest = IxrirexConstants.ToPixelsFloat(30), HorizontalOptions = LayoutOptions.Center };
                PublishIcon.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "PublishProjectCommand");
                var PublishProject = new CustomButton { Text = "Publish", TextColor = Color.White, FontSize = 16, FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD, BorderRadius = 0, HorizontalContentAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, AndroidWrapText = true };
                PublishProject.SetBinding(CustomButton.CommandProperty, "PublishProjectCommand");
                // Each option frame requests half the screen width; for a 360-wide screen that is
                // a request of 180 per frame.
                var privateoption = new CustomFrame
                {
                    BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                    Padding = 0,
                    HasShadow = false,
                    HasBorder = true,
                    BorderWidth = 1,
                    Radius = 5,
                    BorderColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = AppHelper.ScreenSize.Width / 2,
                    Content = new StackLayout
                    {
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children = { LockIcon, SaveProject },
                    },
                };
                // The frame's own tap recognizer is bound to a separate command path,
                // SaveVideoCommand, apart from the one used by its inner icon and button.
                privateoption.tap.SetBinding(TapGestureRecognizer.CommandProperty, "SaveVideoCommand");
                var publicoption = new CustomFrame
                {
                    Padding = 0,
                    HasShadow = false,
                    HasBorder =false,                    
                    Radius = 5,
                    BackgroundColor = IxrirexConstants.IXRIREX_RED,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = AppHelper.ScreenSize.Width / 2,
                    Content = new StackLayout
                    {
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children = { PublishIcon,PublishProject },
                    },
                };
                // As with the private option, the frame's tap uses PublishVideoCommand while its
                // inner controls use PublishProjectCommand.
                publicoption.tap.SetBinding(TapGestureRecognizer.CommandProperty, "PublishVideoCommand");
                // Bottom action bar: a one-unit white divider line above a horizontal row holding
                // the private and public options.
                var dd = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(15, 10, 15, 10),
                    Children =
                    {
                      new BoxView { HeightRequest = 1 , BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand },
                      new StackLayout { Margin = new Thickness(0,10,0,10), Orientation = StackOrientation.Horizontal , Spacing = 15, Children = { privateoption,publicoption } },
                    },
                };

                var tb = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = 0,
                    Children = {
                        ProjectTitle,
                         new BoxView{ HeightRequest=1, HorizontalOptions = LayoutOptions.FillAndExpand , BackgroundColor = IxrirexConstants.IXRIREX_BLACK },
                        ProjectDescriotionEditor,
                        newbackg,
                    },

                };

                // Kept as a public property so other members can scroll it; it wraps only the
                // form, so the header and the action bar stay outside the scrolled area.
                ContentScrollView = new ScrollView { Padding = new Thickness(0, 0, 0, 0), IsClippedToBounds = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,Content = tb };

                // Vertical order is the white strip, the header, a 2-unit grey divider, the scroll
                // view and the action bar; the scroll view is the child set to fill and expand,
                // which keeps the action bar at the bottom.
                gbl = new StackLayout { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), IsClippedToBounds = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { headerbg, headerback, new BoxView{HeightRequest=2, HorizontalOptions = LayoutOptions.FillAndExpand , BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY}, ContentScrollView, dd } };
            }
            Content = gbl;
        }

      

        /// <summary>
        /// On searc bar focused
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Args</param>
        private async void OnSearcBarFocused(object sender, EventArgs e)
        {
            // The scroll runs on the main thread, ending with DoneButtonLayout at the bottom of
            // the visible area, and is animated.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ContentScrollView.ScrollToAsync(DoneButtonLayout, ScrollToPosition.End, true);
            });
        }



        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only a page inside a navigation parent has a bar to recolor; without one, nothing
            // changes.
            var nav = this.GetNavigationParentPage();
            if (nav != null)
            {
                nav.BarTextColor = Color.White;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a garbage collection every time the page goes off screen, before the bar
            // color is set back.
            GC.Collect();
            var nav = this.GetNavigationParentPage();
            if (nav != null)
            {
                // Sets back the black bar text that OnAppearing changed to white, so pages shown
                // after this one get black bar text.
                nav.BarTextColor = Color.Black;
            }
        }

        async void CancelButtonTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any exception from the pop is caught and dropped, so this async void handler
                // never throws to the caller.
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Required by IAnimationPage; no action is taken at the start or end of the slide
        /// animation in either direction.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Passes values through unchanged toward the editor and maps only the exact placeholder
        /// text back to an empty string.
        /// </summary>
        private class DescriptionPlaceholderConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // For example, an emptied editor gets "Description with hashtags" on unfocus, and
                // that text comes back here as ""; any other string, or a value that is not a
                // string, is returned as it is.
                return (value as string) == "Description with hashtags" ? string.Empty : value;
            }
        }
    }

   
}
