/*
 * Builds an audio trim page entirely in code: a top bar with a back button and title, a play
 * button, a track info row, a waveform strip between two draggable cutter handles, trim time
 * labels and a save button. Nearly every changing value, including marker bounds, labels, widths
 * and commands, comes through bindings to properties of the page's BindingContext, so the page
 * holds very little state of its own. A SkiaSharp canvas draws the waveform as a row of bars, with
 * the bar count taken from the view model's WaveWidth. Each time the page appears it attaches pan
 * recognizers to the two cutter layouts and passes every gesture to the view model's UpdateMarks.
 * The BindingContext must therefore be a ProjectTrimBeatViewModel before the canvas paints or a
 * cutter is dragged.
 */
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using TwinTechsFormsExample;
using System.Collections.Generic;
using Acr.UserDialogs;
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TwinTechs.Gestures;
using Plugin.MediaManager;

namespace IXRIREX
{
    /// <summary>
    /// Implements IAnimationPage so page transitions can use PageAnimation, and relies on the XLabs
    /// BaseView base class for the BindingContext that every binding below resolves against.
    /// </summary>
    public class ProjectTrimBeatPage : XLabs.Forms.Mvvm.BaseView, IAnimationPage
    {
        /// <summary>
        /// Side length in device units for the play and save buttons, computed once in the
        /// constructor from the screen width.
        /// </summary>
        private int iconSize;
        /// <summary>
        /// Horizontal space taken off the screen width when sizing the waveform grid and both
        /// cutter layouts. It is public and static, so any change affects every instance and any
        /// outside reader.
        /// </summary>
        public static double CutterWidth = 40;
        /// <summary>
        /// Kept as a field because OnAppearing attaches the end-handle pan recognizer to this
        /// layout after the constructor has built it.
        /// </summary>
        private AbsoluteLayout EndTrimCutterLayout { get; set; }
        /// <summary>
        /// The start-handle counterpart of EndTrimCutterLayout, which OnAppearing also reaches
        /// through this property.
        /// </summary>
        private AbsoluteLayout StartTrimcutterLayout { get; set; }

        /// <summary>
        /// Get-only, so its value can be set only in the constructor, which assigns a short
        /// slide-in from the right.
        /// </summary>
        public IPageAnimation PageAnimation { get; }
        /// <summary>
        /// Required by IAnimationPage; the page takes no action when a transition ends.
        /// </summary>
        public void OnAnimationFinished(bool isPopAnimation)
        { 
        }

        /// <summary>
        /// Required by IAnimationPage; the page takes no action when a transition starts.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        { 
        }

        /// <summary>
        /// Black 10-unit stroke used for every waveform bar in OnCanvasViewPaintSurface.
        /// </summary>
        private SKPaint paint;
        /// <summary>
        /// Green 10-unit stroke with the same style as paint.
        /// </summary>
        private SKPaint paint2;

        /// <summary>
        /// Builds the whole view tree once, so later changes reach the page only through bindings
        /// to the view model.
        /// </summary>
        public ProjectTrimBeatPage()
        {
            // The screen size read here also sets the widths of the waveform grid and the cutter
            // layouts further down.
            var screenSize = TwinTechs.Example.AppHelper.ScreenSize;
            // The cast applies to Width before the division, so integer division follows; a
            // 375.5-wide screen gives 375 / 4 = 93, minus 20 = 73.
            iconSize = (int)screenSize.Width / 4 - 20;
            // Stored in the get-only PageAnimation, which the IAnimationPage machinery reads when
            // pushing or popping this page.
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromRight
            };
            // The stroke style makes each DrawLine call produce a 10-unit-wide bar; with bars 15
            // units apart, this leaves a 5-unit gap between neighbours.
            paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.Black.ToSKColor(),
                StrokeWidth = 10
            };
            // Uses the app's green, converted to an SKColor because SkiaSharp paints take SKColor
            // rather than a Forms Color.
            paint2 = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = IxrirexConstants.IXRIREX_GREEN.ToSKColor(),
                StrokeWidth = 10
            };
            // The page background shows around the grey top bar and behind the trim area.
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // Hides the system navigation bar, so the custom back button in the top bar is the
            // only on-screen way back.
            NavigationPage.SetHasNavigationBar(this, false);

            // The SVG source is loaded with a colour-replacement dictionary, which swaps the first
            // colour string for the second when the image is rendered.
            var backButton = new ContentViewButton
            {
                Padding = new Thickness(0,10,10,10),
                Content = new SvgCachedImage
                {
                    HeightRequest = 20, 
                    WidthRequest = 20,
                    Source = new SvgImageSource(IxrirexConstants.WHITEBACK, 0, 0, true, new Dictionary<string, string>{
                        {"#fff", "#fffff"}
                    })
                }
            };
            // The back action runs whatever BackCommand the binding context exposes; without that
            // property, a tap does nothing.
            backButton.tap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "BackCommand");

            // The canvas repaints through PaintSurface. Its width request is bound, so a new
            // WaveWidth resizes it and triggers a new paint.
            var waveCanvas = new SKCanvasView
            {
                HeightRequest =200,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10,0,10,0),
            };
            // The same WaveWidth value sets the loop count in OnCanvasViewPaintSurface, so the
            // width and the bar count change together.
            waveCanvas.SetBinding(VisualElement.WidthRequestProperty, "WaveWidth");
            // The handler casts BindingContext, so a paint must not happen before the view model
            // is assigned.
            waveCanvas.PaintSurface += OnCanvasViewPaintSurface;

            // A three-row grid frames the canvas between two thin grey rules: auto-height rows at
            // top and bottom, with the canvas in a fixed middle row of 200 - 4 = 196.
            var waveGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = 200-4},
                    new RowDefinition{Height = GridLength.Auto},
                }, 
                Children = {
                    {new BoxView
                    {
                        // The top rule; its 2-unit height sets the size of the first auto row.
                        HeightRequest = 2,
                        BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },0,0 },
                    {waveCanvas,0,1},
                    {new BoxView
                    {
                        // The bottom rule, matching the top one in height and colour.
                        HeightRequest = 2,
                        BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },0,2},
                },
                HeightRequest = 200 + 2,
                RowSpacing = 0
            };
            // With PositionProportional, X and Y are fractions of the parent while width and
            // height stay absolute. On a 400-wide screen the grid sits at the left edge and 5%
            // down, 360 wide and 200 tall.
            AbsoluteLayout.SetLayoutBounds(waveGrid, new Rectangle(0, 0.05, TwinTechs.Example.AppHelper.ScreenSize.Width - CutterWidth, 200));
            // Without this flag, the 0.05 above would be read as an absolute offset and the grid
            // would sit at the top edge.
            AbsoluteLayout.SetLayoutFlags(waveGrid, AbsoluteLayoutFlags.PositionProportional);

            // Start handle: a down-arrow image whose position comes entirely from the view model's
            // Finger1 bounds, inside a layout the width of the waveform, so dragging moves only
            // the image.
            StartTrimcutterLayout = new AbsoluteLayout
            {
                Children ={
                    new Image
                    {
                        // The image's layout bounds and flags are both bound; the flags binding
                        // reads a view model property whose path happens to be named
                        // PositionProportional, not the enum value directly.
                        HeightRequest = 200,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = IxrirexConstants.DownArrowFilled,
                    }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "Finger1")
                    .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional")
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ClassId = "Start",
                Margin = new Thickness(10, 0, 10, 0),
                WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width- CutterWidth,
                Padding = 0
            };

            // End handle, built like the start handle but with an up-arrow image, Finger2 bounds
            // and ClassId "End", and placed below the waveform instead of above it.
            EndTrimCutterLayout = new AbsoluteLayout
            {
                Children ={
                    new Image
                    {
                        // Positioned through the Finger2 binding, so UpdateMarks moves it by
                        // changing that view model property.
                        HeightRequest = 200,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = IxrirexConstants.UpArrowFilled,
                    }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "Finger2")
                    .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional")
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ClassId = "End",
                WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width - CutterWidth,
                Margin = new Thickness(10, 0, 10, 0),
                Padding = 0
            };

            // From top to bottom: a grey spacer, the top bar, a divider, then a column holding the
            // play button, the track info row, the trim block, the time labels and the save
            // button. The trim block stacks the start handle, an overlay layout and the end
            // handle. The overlay draws a dimming box, a green play cursor, a red start marker and
            // a blue end marker over the waveform, each placed by a bound bounds property. The
            // trim block pushes its actual Width and X back to TrimViewWidth and TrimViewX through
            // two-way bindings.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    new StackLayout{
                        // A fixed-height grey strip above the top bar, sized through
                        // IxrirexConstants.ToPixels.
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = IxrirexConstants.ToPixels(38),
                        BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
                    },
                    new  StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                        BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
                        Spacing = 0,
                        Padding = new Thickness(0, 0, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new StackLayout{
                                // Left slot of the top bar, holding the back button with a left
                                // inset.
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.Start,
                                Padding = new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
                                Children = {
                                    backButton
                                }
                            },
                            new StackLayout{
                                Padding = new Thickness(0),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Children = {
                                    new StackLayout{
                                        // Middle slot holding the title. Its CenterAndExpand
                                        // options let it take the space left between the two side
                                        // slots.
                                        Padding = new Thickness(20,0,0,0),
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        Children = {
                                            new Label{
                                                // Fixed title text; it is the only label in the top
                                                // bar and has no binding.
                                                Text = "Trim Audio",
                                                FontSize = 20,
                                                TextColor = IxrirexConstants.IXRIREX_BLACK,
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
                                            }
                                        }
                                    }
                                }
                            },
                            new StackLayout{
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.End,
                                Padding = new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
                                Children = {
                                    new ContentView{
                                        // An empty 40 x 40 view that fills the end slot opposite
                                        // the back button.
                                        WidthRequest = 40,
                                        HeightRequest = 40
                                    }
                                }
                            } 
                        }
                    },
                    new BoxView
                    {
                        HeightRequest = 2,
                        BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Vertical,
                        Margin = new Thickness(0,20,0,20),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children = {
                            new SvgCachedImageButton {
                               // The play button's image, command and on/off SVGs all come from
                               // bindings; IsOn = false only sets its starting state.
                               HeightRequest = iconSize,
                               WidthRequest = iconSize,
                               Aspect = Aspect.AspectFit,
                               VerticalOptions = LayoutOptions.StartAndExpand,
                               HorizontalOptions = LayoutOptions.Center,
                               IsOn = false
                            }.WithBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "PlaySource")
                            .WithBinding(SvgCachedImageButton.ClickedCommandProperty, "PlayCommand")
                            .WithBinding(SvgCachedImageButton.OnSvgProperty, "PlayOnSvg")
                            .WithBinding(SvgCachedImageButton.OffSvgProperty, "PlayOffSvg"),

                            new StackLayout{
                                Orientation = StackOrientation.Horizontal,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Margin = new Thickness(0,0,10,0),
                                Children = {
                                    new StackLayout{
                                        // Track info row: the title is cut to 10 characters by
                                        // StringTruncateConverter(10), and the profile name is
                                        // formatted as "@{0}". The duration label to the right
                                        // turns a double into time text through
                                        // DoubleToTimeConverter, and the literal "3:02" shows only
                                        // until the binding supplies a value.
                                        Spacing = 0,
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        Children = {
                                            new ContentView{WidthRequest = 40},
                                            new Label{
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                TextColor = Color.Black,
                                                FontSize = 14,
                                                FontAttributes = FontAttributes.Bold,
                                                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD
                                            }.WithBinding(Label.TextProperty,"Item.TrackTitle", converter: new Converter.StringTruncateConverter(10)),
                                            new Label{
                                                Text = " - ", 
                                            },
                                            new Label{
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                TextColor = Color.Black,
                                                FontSize = 14,
                                                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                            }.WithBinding(Label.TextProperty, "Item.ProfileName", converter: null, stringFormat:"@{0}" ),
                                        }
                                    },
                                    new Label{
                                        HorizontalOptions = LayoutOptions.End,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        Text = "3:02",
                                        TextColor = Color.Black,  
                                        FontAttributes = FontAttributes.Bold,
                                        FontSize = 14,
                                        HorizontalTextAlignment = TextAlignment.End,
                                        WidthRequest = 40
                                    }.WithBinding(Label.TextProperty, "Item.TrackDuration", converter: new Converter.DoubleToTimeConverter())
                                }
                            },

                            new StackLayout{
                                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                Spacing = 0,
                                Orientation = StackOrientation.Vertical,
                                Children = 
                                {
                                    StartTrimcutterLayout,
                                    new AbsoluteLayout{
                                        Children ={
                                            waveGrid,
                                            new BoxView
                                            {
                                                HeightRequest = 200,
                                                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                            }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "TrimmedBounds")
                                            .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional"),
                                            new BoxView
                                            {
                                                HeightRequest =200,
                                                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                WidthRequest = 1
                                            }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "PlayCursorBounds")
                                            .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional"),
                                            new BoxView
                                            {
                                                HeightRequest = 200,
                                                BackgroundColor = Color.Red,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                WidthRequest = 3
                                            }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "StartTrimBounds")
                                            .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional"),
                                            new BoxView
                                            {
                                                HeightRequest = 200,
                                                BackgroundColor = Color.Blue,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                WidthRequest = 3
                                            }.WithBinding(AbsoluteLayout.LayoutBoundsProperty, "EndTrimBounds")
                                            .WithBinding(AbsoluteLayout.LayoutFlagsProperty, "PositionProportional")
                                        },
                                        Margin = new Thickness(20,0,20,0),
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand
                                    }.WithBinding(VisualElement.WidthRequestProperty, "WaveWidth"),
                                    EndTrimCutterLayout
                                }
                            }.WithBinding(VisualElement.WidthRequestProperty, "WaveWidth").WithBinding(VisualElement.WidthProperty, "TrimViewWidth", mode: BindingMode.TwoWay).WithBinding(VisualElement.XProperty, "TrimViewX", mode: BindingMode.TwoWay),

                            new StackLayout{
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children = {
                                    new Label{
                                        // The large label shows the trimmed length, converted from
                                        // Item.TrimFileDuration by DoubleToTimeConverter, so the
                                        // literal "1:02" is a starting value only.
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,                                        
                                       VerticalOptions = LayoutOptions.CenterAndExpand,
                                       Text = "1:02",
                                       TextColor = Color.Black,
                                       FontSize = 32,
                                       FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
                                    }.WithBinding(Label.TextProperty, "Item.TrimFileDuration", converter: new Converter.DoubleToTimeConverter()),
                                    new StackLayout{
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        Orientation = StackOrientation.Horizontal,
                                        Children = {
                                            new Label{
                                        // The start and end times come already formatted as
                                        // strings from TrimStartTimeLabel and TrimEndTimeLabel, so
                                        // these labels use no converter. Their red and dark blue
                                        // text matches the colours of the start and end markers.
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,                                        
                                       VerticalOptions = LayoutOptions.CenterAndExpand,
                                       Text = "0:12",
                                       TextColor = IxrirexConstants.IXRIREX_RED,
                                       FontSize = 24,
                                       FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
                                    }.WithBinding(Label.TextProperty, "TrimStartTimeLabel"),
                                           new Label{
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,                                        
                                       VerticalOptions = LayoutOptions.CenterAndExpand,
                                       Text = "|",
                                       TextColor = Color.Black,
                                       FontSize = 24,
                                       FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
                                    },
                                            new Label{
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,                                        
                                       VerticalOptions = LayoutOptions.CenterAndExpand,
                                       Text = "1:32",
                                       TextColor = IxrirexConstants.IXRIREX_DARKBLUE,
                                       FontAttributes = FontAttributes.Bold,
                                       FontSize = 24,
                                       FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
                                    }.WithBinding(Label.TextProperty, "TrimEndTimeLabel")
                                        }
                                    }
                                }
                            },

                            new SvgCachedImageButton{
                                Source = IxrirexConstants.CheckeBlueCircleIcon,
                                HeightRequest = iconSize,
                                WidthRequest = iconSize,
                                Aspect = Aspect.AspectFit,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0,10,0,0),
                            }.WithBinding(SvgCachedImageButton.ClickedCommandProperty, "SaveCommand")
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Redraws the waveform strip on each paint request as symmetric vertical bars around the
        /// canvas's horizontal centre line.
        /// </summary>
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // info holds the surface size in pixels, which can differ from the view's device-unit
            // size.
            SKImageInfo info = e.Info;
            // The canvas belongs to the surface for this paint call only, so it is read from the
            // event on every call and not stored.
            SKCanvas canvas = e.Surface.Canvas;
            // Clear with no colour clears to transparent, which removes the previous bars before
            // new ones are drawn.
            canvas.Clear();
            // The as cast yields null when BindingContext is some other type, and the loop below
            // reads vm.WaveWidth without a check, so a ProjectTrimBeatViewModel must already be
            // assigned.
            ProjectTrimBeatViewModel vm = BindingContext as ProjectTrimBeatViewModel;
            // One bar per step up to WaveWidth, so a WaveWidth of 300 draws 300 bars.
            for (int i = 0; i < vm.WaveWidth; i++)
            {
                // The heights are drawn afresh on every paint, so the bars change each time the
                // canvas repaints. With a surface 400 high, the call is bounded by 10 and 190,
                // which keeps each half-bar inside the 200-pixel half height.
                int value = IxrirexConstants.RND.Next(10, info.Height / 2 - 10);
                // Bars are 15 pixels apart, so bar 4 sits at x = 60.
                float x = i * 15;
                // info.Height / 2 is integer division done before the conversion to float; a
                // height of 401 gives y = 200.
                float y = info.Height / 2;
                // Upper half of the bar: a line from the centre up to y - value.
                canvas.DrawLine(x, y, x, y - value, paint);
                // Lower half of the bar, mirroring the upper half so each bar is symmetric about
                // the centre line.
                canvas.DrawLine(x, y, x, y + value, paint);
            }
        }

        /// <summary>
        /// Runs when the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            // The base call goes first, so any base-class handling finishes before the collection
            // below.
            base.OnDisappearing();
            // Forces a blocking collection of all generations each time the page disappears.
            System.GC.Collect();
        }

        /// <summary>
        /// Attaches the drag handling here instead of in the constructor, so it runs each time the
        /// page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base class handles its own appearing logic before the recognizers are attached.
            base.OnAppearing();
            // The start handle's recognizer sets IsConsumingTouchesInParallel to false, while the
            // end handle's recognizer sets it to true.
            var gestureRec = new PanGestureRecognizer()
            {
                IsConsumingTouchesInParallel = false
            };
            // Passes the first callback argument to UpdateMarks and ignores the second; the cast
            // again assumes the view model is the BindingContext.
            gestureRec.OnAction += (arg1, arg2) =>
            {
                (BindingContext as ProjectTrimBeatViewModel).UpdateMarks(arg1);
            };
            // The recognizer is attached to the whole start layout, which spans the waveform
            // width, so a pan anywhere across that strip is reported.
            StartTrimcutterLayout.AddGestureRecognizer(gestureRec);
            // The end handle's recognizer, set up like the start one apart from the parallel-touch
            // setting.
            var gestureRec2 = new PanGestureRecognizer()
            {
                IsConsumingTouchesInParallel = true
            };
            // The same UpdateMarks call as for the start handle, so the view model has to tell the
            // two handles apart from the argument it receives.
            gestureRec2.OnAction += (arg1, arg2) =>
            {
                (BindingContext as ProjectTrimBeatViewModel).UpdateMarks(arg1);
            };
            // Attaches to the whole end layout below the waveform, in the same way as the start
            // layout above it.
            EndTrimCutterLayout.AddGestureRecognizer(gestureRec2);
        }
    }
}
