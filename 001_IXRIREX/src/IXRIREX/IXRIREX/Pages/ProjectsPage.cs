/*
 * Builds a full-screen page in code. At the top are a gray header with a back button and a title.
 * Below are two tappable record options (voice and video) side by side, and then a three-column
 * list of projects. Every action and the list reach the binding context only by property name
 * (BackCommand, RecordVoiceCommand, RecordVideoCommand, Projects, ProjectTappedCommand), so the
 * view model must expose those names. Once layout has given the two option columns a width,
 * SetImageCircles turns each colored frame into a square of that width, rounds it into a circle
 * and shrinks the icon inside. The page also supplies a short fade-from-bottom animation with
 * empty start and finish callbacks.
 */
using System;
using DLToolkit.Forms.Controls;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
 public class ProjectsPage : BaseView, IAnimationPage
    {
        /// <summary>
        /// Column containers for the two options; their laid-out Width is the input SetImageCircles
        /// uses to size the circles.
        /// </summary>
        StackLayoutButton RecordVoiceView { get; set; }
        StackLayoutButton RecordVideoView { get; set; }
        /// <summary>
        /// Colored frames that SetImageCircles resizes into circles; each is also tappable on its
        /// own.
        /// </summary>
        FrameButton RecordVoiceImageView { get; set; }
        FrameButton RecordVideoImageView { get; set; }

        /// <summary>
        /// Read by whatever consumes IAnimationPage: a short fade that enters from the bottom.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new FadePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };

        /// <summary>
        /// Icons inside the frames; their size is set relative to the frame in SetImageCircles.
        /// </summary>
        SvgCachedImage RecordVoiceImage { get; set; }
        SvgCachedImage RecordVideoImage { get; set; }
        FlowListView ProjectsListView { get; set; }

        /// <summary>
        /// Builds the whole visual tree once; afterwards only the controls kept in properties are
        /// changed again, by SetImageCircles.
        /// </summary>
        public ProjectsPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // Hides the platform navigation bar, because the page draws its own header row with a
            // back button.
            NavigationPage.SetHasNavigationBar(this, false);
            var topHeaderStackFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.ToPixels(38),
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
            };

            var titleStack = new StackLayout
            {
                Padding = new Thickness(20,0,0,0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children ={
                    new Label
                    {             
                          Text = "Create Project",         
                         FontSize = 20,
                         TextColor = IxrirexConstants.IXRIREX_BLACK,
                                 HorizontalTextAlignment = TextAlignment.Center,      
                          FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                    }
                }
            };

            // Empty 40x40 box in the end slot of the header bar, so the row has content on both
            // sides of the centered title.
            var rightPlaceholder = new ContentView
            {
                HeightRequest = 40,
                WidthRequest = 40
            };

            var backImage = new SvgCachedImage
            {
                Source = new SvgImageSource(IxrirexConstants.WHITEBACK,0,0,true,new System.Collections.Generic.Dictionary<string, string>{
                    { "#fff", "#fffff" }
                }),
                HeightRequest = 20,
                WidthRequest =20,
            };

            var backButton = new ContentViewButton
            {
                Padding=new Thickness(0,10,10,10)
            };
            backButton.Content = backImage;
            // Tapping the back arrow runs BackCommand from the binding context through the
            // button's own tap recognizer.
            backButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            // Header row with three slots: back button at Start, title centered and expanding,
            // placeholder at End.
            var innerHeaderBar = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
                Children ={
                                new StackLayout{
                                    VerticalOptions=LayoutOptions.CenterAndExpand,
                                    HorizontalOptions=LayoutOptions.Start,
                                    Padding=new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
                                      Children =
                            {
                                backButton
                                }
                                },
                                new StackLayout{
                                    Padding=new Thickness(0,0,0,0),

                                    HorizontalOptions=LayoutOptions.CenterAndExpand,
                                    VerticalOptions=LayoutOptions.CenterAndExpand,
                                      Children =
                            {
                                titleStack
                                }
                                },
                            new StackLayout
                    {
                        VerticalOptions=LayoutOptions.CenterAndExpand,
                        HorizontalOptions=LayoutOptions.End,
                        Padding=new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
                       Children ={
                                rightPlaceholder
                                }
                    }
                            }
                };
          
            RecordVoiceImage = new SvgCachedImage
            {
                Source = IxrirexConstants.MICROPHONEIMG,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Red frame with no padding, so the icon sits directly inside it; VerticalOptions
            // Start keeps it at the top of its column once its height is set.
            RecordVoiceImageView = new FrameButton
            {
                BackgroundColor = IxrirexConstants.IXRIREX_RED,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                Content = RecordVoiceImage
            };

            // The frame and its whole column (bound below) both run RecordVoiceCommand, so a tap
            // on the circle or on the labels triggers the same command.
            RecordVoiceImageView.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordVoiceCommand");

            var label = new Label()
            {
                Text = "Record Voice",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            var label2 = new Label()
            {
                Text = "Record  Vocals",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 9,

                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 0)
            };

            var label5 = new Label()
            {
                Text = "Headphones required",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 9,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Video icon and frame are built the same way as the voice pair, differing only in
            // image and color.
            RecordVideoImage = new SvgCachedImage
            {
                Source = IxrirexConstants.VIDEOWHITEIMG,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            RecordVideoImageView = new FrameButton
            {
                BackgroundColor =  Color.FromHex("#1C46E9"),
                HasShadow = false,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                Content = RecordVideoImage
            };

            RecordVideoImageView.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordVideoCommand");

            var label3 = new Label()
            {
                Text = "Shoot Video",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            var label4 = new Label()
            {
                Text = "Shoot video and freestyle over any beat",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 9,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 0)
            };

            // Voice column: circle, title, subtitle and headphone note stacked with zero spacing.
            // Its left and right margins of 20 are subtracted again when the circle size is
            // computed.
            RecordVoiceView = new StackLayoutButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(20, 30, 20, 10),
                Children =
                {
                    RecordVoiceImageView,
                    label,
                    label2,
                    label5
                }
            };
            RecordVoiceView.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordVoiceCommand");

            // Thin vertical divider; it occupies the middle Auto column, so that column is only as
            // wide as the divider.
            var lineBox = new BoxView { WidthRequest = 1.5, BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY };

            RecordVideoView = new StackLayoutButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(20, 30, 20, 10),
                Children =
                {
                    RecordVideoImageView,
                    label3,
                    label4
                }
            };
            RecordVideoView.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordVideoCommand");

            // Two equal star columns share the width left after the Auto divider column, which
            // keeps the voice and video columns the same width. SetImageCircles relies on that.
            var recordGrid = new Grid
            {
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 10, 0, 20),
                ColumnDefinitions = {
                    new ColumnDefinition(){ Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){ Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition(){ Width = new GridLength(1,GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
                }
            };

            // Children.Add(view, column, row) puts voice on the left, the divider in the middle
            // and video on the right, all in row 0.
            recordGrid.Children.Add(RecordVoiceView, 0, 0);
            recordGrid.Children.Add(lineBox, 1, 0);
            recordGrid.Children.Add(RecordVideoView, 2, 0);

            // Shows projects three per row, each cell built from ProjectsViewCell with a fixed row
            // height of 160.
            ProjectsListView = new FlowListView{
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        VerticalOptions=LayoutOptions.FillAndExpand,
                        Margin=new Thickness(0,15,0,15),
                        FlowColumnCount=3,
                        FlowColumnTemplate=new DataTemplate(typeof(ProjectsViewCell)),
                        SeparatorVisibility= SeparatorVisibility.None,
                                RowHeight=160                        
                    };
            // The items come from the bound Projects collection, and a tap on an item runs
            // ProjectTappedCommand.
            ProjectsListView.SetBinding(FlowListView.FlowItemsSourceProperty, "Projects");
            ProjectsListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "ProjectTappedCommand");

            // Record options on top, with the project list taking the remaining height.
            var innerGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children ={
                    recordGrid,
                    ProjectsListView
                }
            };
            
            // From top to bottom the page holds the gray strip, the header row, a 2-unit light
            // grey rule and the content area.
            Content=new StackLayout{
                        Spacing=0,
                        Padding=new Thickness(0),
                        Children={
                                topHeaderStackFrame,                                    innerHeaderBar,new BoxView{
                                    HorizontalOptions=LayoutOptions.FillAndExpand,
                                    HeightRequest=2,
                                    BackgroundColor=IxrirexConstants.IXRIREX_LIGHT_GREY
                                },
                            innerGrid
                        }
                    };
        }

        /// <summary>
        /// Before the first layout pass, view widths are not yet positive. The check skips sizing
        /// here until real widths exist, and OnSizeAllocated covers that later pass.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (RecordVoiceView.Width > 0 && RecordVideoView.Width > 0)
                SetImageCircles();
        }

        /// <summary>
        /// Runs whenever the page receives a size, for example after rotation, so the circles are
        /// recomputed from the current column widths.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (RecordVoiceView.Width > 0 && RecordVideoView.Width > 0)
                SetImageCircles();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
          

        }
        /// <summary>
        /// Makes each option frame a square whose side is its column's Width minus the column's
        /// left and right margins. It sets the minimum sizes to the same value so layout cannot
        /// shrink the square. Example: a column Width of 160 with margins 20 and 20 gives a 120x120
        /// frame. The corner radius is then 120 / 1.98 ≈ 60.6, just over half the side, so the
        /// corners meet as a circle. The icon becomes 120 / 2.8 ≈ 42.9 square.
        /// </summary>
        void SetImageCircles()
        {
            try
            {
                RecordVoiceImageView.WidthRequest = RecordVoiceView.Width - RecordVoiceView.Margin.Left - RecordVoiceView.Margin.Right;
                RecordVoiceImageView.HeightRequest = RecordVoiceView.Width - RecordVoiceView.Margin.Left - RecordVoiceView.Margin.Right;
                RecordVoiceImageView.MinimumWidthRequest = RecordVoiceView.Width - RecordVoiceView.Margin.Left - RecordVoiceView.Margin.Right;
                RecordVoiceImageView.MinimumHeightRequest = RecordVoiceView.Width - RecordVoiceView.Margin.Left - RecordVoiceView.Margin.Right;

                RecordVideoImageView.WidthRequest = RecordVideoView.Width - RecordVideoView.Margin.Left - RecordVideoView.Margin.Right;
                RecordVideoImageView.HeightRequest = RecordVideoView.Width - RecordVideoView.Margin.Left - RecordVideoView.Margin.Right;
                RecordVideoImageView.MinimumWidthRequest = RecordVideoView.Width - RecordVideoView.Margin.Left - RecordVideoView.Margin.Right;
                RecordVideoImageView.MinimumHeightRequest = RecordVideoView.Width - RecordVideoView.Margin.Left - RecordVideoView.Margin.Right;


                // Only the voice frame's side is used for both radii, so the video circle is round
                // only while both columns share a width.
                double min = Math.Min(RecordVoiceImageView.WidthRequest, RecordVoiceImageView.HeightRequest);
                try
                {
                    // Each radius assignment has its own empty catch, so a failure on one frame
                    // does not stop the other frame or the icon sizing below.
                    RecordVoiceImageView.CornerRadius = (float)(min / 1.98);
                }
                catch (Exception) { }
                try
                {
                    RecordVideoImageView.CornerRadius = (float)(min / 1.98);
                }
                catch (Exception) { 
                
                }
                // Icons take 1/2.8 of the frame side, about 36 percent, and stay centered through
                // their CenterAndExpand options.
                RecordVoiceImage.HeightRequest = RecordVoiceImageView.HeightRequest/2.8;
                RecordVoiceImage.WidthRequest = RecordVoiceImageView.WidthRequest/2.8;
                RecordVideoImage.HeightRequest = RecordVideoImageView.HeightRequest / 2.8;
                RecordVideoImage.WidthRequest = RecordVideoImageView.WidthRequest / 2.8;

            }
            catch (Exception) { }
        }
        /// <summary>
        /// IAnimationPage callbacks; this page does nothing when its transition starts or ends.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
           
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
