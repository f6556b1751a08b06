/*
 * A grid list cell shows one recording part as a tinted icon, a title label and a horizontally
 * scrolling SkiaSharp canvas with random waveform bars. InitializeCell builds the view tree once.
 * SetupCell runs on each bind, including recycling. It copies the bound ProjectPart into the
 * views, adds the icon's tap recognizer once and re-hooks the paint handler. The tap, pan and
 * paint handlers all read the Item property when they run, so they act on whichever part the cell
 * was last bound to.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using XLabs.Forms.Controls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Plugin.CrossPlatformTintedImage.Abstractions;
using TwinTechs.Gestures;
using TapGestureRecognizer = TwinTechs.Gestures.TapGestureRecognizer;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Example;

namespace IXRIREX
{
    public class RecordMusicListCell : FastGridCell
    {
        /// <summary>
        /// One stroke paint is reused for every bar drawn in OnCanvasViewPaintSurface; SetupCell
        /// sets its color to white before a redraw.
        /// </summary>
        SKPaint paint = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 5
        };

        public RecordMusicListCell()
        {
        }

        /// <summary>
        /// Set from the binding context in SetupCell and read later by the tap, pan and paint
        /// handlers.
        /// </summary>
        private ProjectPart Item { get; set; }

        TintedImage ItemImage { get; set; }

        Label ItemNameLabel { get; set; }

        SKCanvasView ItemRecordingWavesImage { get; set; }

        ScrollView ItemRecordingWavesCell { get; set; }

        TapGestureRecognizer TGR { get; set; }

        LongPressGestureRecognizer LPGR { get; set; }

        PanGestureRecognizer PGR { get; set; }

        /// <summary>
        /// Captured only when a pan begins; every later pan event measures its offset from this
        /// point.
        /// </summary>
        Xamarin.Forms.Point StartPoint { get; set; }

        Xamarin.Forms.Point EndPoint { get; set; }

        protected override void InitializeCell()
        {
            // Binds the cell background to the BackgroundColor of whatever object is the binding
            // context.
            this.SetBinding(BackgroundColorProperty, "BackgroundColor");

            // The three columns are 70 and 115 absolute units wide plus an auto-sized column for
            // the waveform; the second row holds only the divider line.
            Grid grid = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength (70, GridUnitType.Absolute) },
                    new ColumnDefinition() { Width = new GridLength (115, GridUnitType.Absolute) },
                    new ColumnDefinition() { Width = new GridLength (1, GridUnitType.Auto) },
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength (1, GridUnitType.Auto) },
                }
            };

            ItemImage = new TintedImage()
            {
                Source = "create_playlist_icon",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            };

            ItemNameLabel = new Label()
            {
                FontSize = 14,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Stays hidden until SetupCell copies ShowWaves into IsVisible; SetupCell also sets
            // its width to the part's Duration.
            ItemRecordingWavesImage = new SKCanvasView()
            {
                HeightRequest = 80,
                MinimumHeightRequest = 70,
                IsVisible = false,
            };

            // InputTransparent lets touches pass through the scroller. The initial width is screen
            // width minus 190, for example 360 - 190 = 170, until SetupCell replaces it.
            ItemRecordingWavesCell = new ScrollView()
            {
                InputTransparent = true,
                IsClippedToBounds = true,
                WidthRequest = AppHelper.ScreenSize.Width - 190,
                Orientation = ScrollOrientation.Horizontal,
                Content = ItemRecordingWavesImage,
            };

            grid.Children.Add(
                new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children =
                    {
                        new ContentView(){
                            BackgroundColor = Color.Transparent,
                            WidthRequest = 70,
                            MinimumWidthRequest = 70,
                            HeightRequest = 80,
                            MinimumHeightRequest = 80,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Content = ItemImage
                        },
                        new ContentView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(2, 0, 2, 0),
                            WidthRequest = 115,
                            MinimumWidthRequest = 115,
                            Content = ItemNameLabel,
                        }
                    }
                }, 0, 0);
            // A 2-unit transparent spacer fills column 1.
            grid.Children.Add(new BoxView() { WidthRequest = 2, BackgroundColor = Color.Transparent }, 1, 0);
            grid.Children.Add(ItemRecordingWavesCell, 2, 0);
            var line = new BoxView() { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY };
            grid.Children.Add(line, 0, 1);
            // The span makes the divider run under all three columns instead of only the first.
            Grid.SetColumnSpan(line, 3);

            View = grid;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Forces a full garbage collection every time a cell disappears.
            GC.Collect();
        }

        protected override void SetupCell(bool isRecycled)
        {
            // The as-cast gives null for any other binding context type, which sends control to
            // the else branch.
            Item = BindingContext as ProjectPart;
			if (Item != null)
			{
                GridViewExtended gridView = Parent as GridViewExtended;

                // The recognizer is created only once per cell instance, so recycled cells do not
                // collect duplicate tap handlers; the lambda reads Item at tap time and sends the
                // current part.
                if (TGR == null)
                {
                    TGR = new TapGestureRecognizer();
                    TGR.OnAction += (sender, e) =>
                    {
                        MessagingCenter.Send(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.RECORDING_ITEM_SELECTED, Item);
                    };
                    ItemImage.GestureRecognizers.Add(TGR);
                    ItemImage.ProcessGestureRecognizers();
                }

				ItemImage.Source = Item.RecordingIcon;
                ItemImage.TintColor = Item.Color;
                ItemNameLabel.Text = Item.Title;
                ItemNameLabel.TextColor = Item.Color;

                ItemRecordingWavesImage.BackgroundColor = Item.BackgroundColor;
                // Requests a repaint so the new background and bars are drawn.
                ItemRecordingWavesImage.InvalidateSurface();

                paint.Color = Color.White.ToSKColor();

                ItemRecordingWavesImage.IsVisible = Item.ShowWaves;
                ItemRecordingWavesImage.WidthRequest = Item.Duration;
                // Removing before adding keeps exactly one subscription however many times
                // SetupCell runs.
                ItemRecordingWavesImage.PaintSurface -= OnCanvasViewPaintSurface;
                ItemRecordingWavesImage.PaintSurface += OnCanvasViewPaintSurface;
                // The visible window is half the screen, e.g. 180 on a 360-wide screen.
                ItemRecordingWavesCell.WidthRequest = AppHelper.ScreenSize.Width / 2;

                if (Item.Type == RecordingType.TeacherTrack)
				{
					// Teacher tracks clamp the window to the shorter of duration and half the
					// screen: Duration 120 on a 360 screen gives min(120, 180) = 120.
					ItemRecordingWavesCell.WidthRequest = Math.Min(Item.Duration, AppHelper.ScreenSize.Width / 2);
                    // Reads only the first part in the grid's items source, then stops.
                    foreach (ProjectPart projectPart in gridView.ItemsSource)
					{
						double duration = projectPart.Duration;
						break;
					}
				}
			}
			else
			{
                // Unbinding detaches the paint handler because that handler reads Item.
                ItemRecordingWavesImage.PaintSurface -= OnCanvasViewPaintSurface;
            }
        }

        /// <summary>
        /// On Began the touch point is stored; each event then sets Item.Offset to the horizontal
        /// distance moved and moves the view to StartPoint.X plus that offset. Starting at x 40 and
        /// now at 100 gives offset 60 and TranslationX 100.
        /// </summary>
        private async void ItemRecordingWavesImagePGR_OnAction(BaseGestureRecognizer recognizer, GestureRecognizerState state)
        {
            View view = (View)recognizer.View;
            string s = "";

            if (state == GestureRecognizerState.Began)
            {
                StartPoint = recognizer.LocationInView(view);
            }
            Element parent = view.Parent;

            EndPoint = recognizer.LocationInView(view);
            Item.Offset = EndPoint.X - StartPoint.X;
            s += "OFFSET: " + Item.Offset;
            view.TranslationX = StartPoint.X + Item.Offset;

            string st = s
                + "POS: " + recognizer.LocationInView(view)
                + "PARENT POS: " + recognizer.LocationInView(view.Parent as VisualElement)
                + "touches: " + recognizer.NumberOfTouches 
                + "state: " + state;
        }

        /// <summary>
        /// Formats the recognizer state and touch positions into a local string.
        /// </summary>
        private void ItemRecordingWavesImageLPR_OnAction(BaseGestureRecognizer recognizer, GestureRecognizerState state)
        {
            View view = (View)recognizer.View;
            string s =
                  recognizer + "\n"
                + "POS: " + recognizer.LocationInView(view)
                + "PARENT POS: " + recognizer.LocationInView(view.Parent as VisualElement)
                + "touches: " + recognizer.NumberOfTouches
                + "state: " + state;
        }

        /// <summary>
        /// Clears the canvas and draws one vertical bar per unit of durationToShow, mirrored above
        /// and below the horizontal center line. Bars sit size + 2 = 7 pixels apart.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;
            int size = 5;

            canvas.Clear();
            // Other part types draw 1.3 bars per duration unit: Duration 100 gives 130 bars, the
            // last at x = 129 * 7 = 903.
            double durationToShow = Item.Duration * 1.3;
            if (Item.Type == RecordingType.TeacherTrack)
            {
                // Teacher tracks draw a fixed count of half the screen width in bars.
                durationToShow = AppHelper.ScreenSize.Width / 2;
            }
            if (info.Height > size)
                for (int i = 0; i < durationToShow; i++)
                {
                    // Random.Next needs an upper bound of at least 5, which holds when the surface
                    // is 30 or more pixels tall. For a 160-high surface each half-bar is 5 to 69
                    // pixels. Bars are re-randomized on every repaint.
                    int height = IxrirexConstants.RND.Next(5, info.Height / 2 - 10);
                    int x = i * (size + 2);
                    int y = info.Height / 2;
                    // Draws the same length upward and then downward from the center so each bar
                    // is symmetric.
                    canvas.DrawLine(x, y, x, y - height, paint);
                    canvas.DrawLine(x, y, x, y + height, paint);
                }
        }
    }
}
