/*
 * Shows a profile's playlists as a three-column grid inside a scroll view, with a "no playlist
 * created" message above it. The page binds to its binding context's Playlists,
 * PlaylistTappedCommand, IsListViewVisible and IsNoDataFoundViewVisible, so the empty message and
 * the grid are shown or hidden by two separate properties. Each grid item is drawn by
 * ProfilePlaylistsViewCell, which binds PlaylistImage and Name from its own item. The cell keeps
 * its framed image square by copying the frame's width into its height request.
 */
using System;

using DLToolkit.Forms.Controls;

using FFImageLoading.Forms;

using Xamarin.Forms;

using System.ComponentModel;

namespace IXRIREX
{
    public class ProfilePlaylistsView : XLabs.Forms.Mvvm.BaseView
    {

        FlowListView PlaylistListView { get; set; }

        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
       

        public ProfilePlaylistsView()
        {

            // Each row is a third of the screen width plus 20, so the square cell and its label
            // fit; for a 375-wide screen, (int)(375 / 3.0) + 20 = 145.
            var width = (int)(TwinTechs.Example.AppHelper.ScreenSize.Width / 3.0) + 20; //20 is margin
         
                        PlaylistListView = new FlowListView()
                        {
                            Margin = new Thickness(0, 15, 0, 15),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            FlowColumnCount = 3,
                            RowHeight = width,
                            SeparatorVisibility = SeparatorVisibility.None,
                            FlowColumnTemplate = new DataTemplate(typeof(ProfilePlaylistsViewCell))
                        };

                        // Clearing the selection right away keeps a tapped row from staying
                        // highlighted; taps are handled through the bound FlowItemTappedCommand
                        // instead.
                        PlaylistListView.ItemSelected += (sender, e) =>
                        {
                            ((ListView)sender).SelectedItem = null;
                        };

              
                        StackLayout NoDataStackLayout = new StackLayout()
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Padding = 20,
                            Children =
                            {
                                new Label
                                {
                                   Text = "no playlist created",
                                   TextColor = IxrirexConstants.IXRIREX_GREY,
                                   FontSize = 15,

                                   FontFamily = IxrirexConstants.HELVETICA_NEUI,
                                   VerticalOptions = LayoutOptions.CenterAndExpand,
                                   HorizontalOptions = LayoutOptions.CenterAndExpand,
                                   VerticalTextAlignment = TextAlignment.Center,
                                   HorizontalTextAlignment = TextAlignment.Center
                                }
                            }
                        };



            // The empty message and the grid use two different properties, so the binding context
            // has to set both.
            NoDataStackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.TwoWay);

            PlaylistListView.SetBinding(FlowListView.FlowItemsSourceProperty, "Playlists");
            PlaylistListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "PlaylistTappedCommand");
            PlaylistListView.SetBinding(FlowListView.IsVisibleProperty, "IsListViewVisible");


            // The message and the grid share one stack, so when both are visible the message sits
            // above the grid and everything scrolls together.
            ScrollView PlaylistScrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Content = new StackLayout
                {
                          VerticalOptions = LayoutOptions.FillAndExpand,
                          HorizontalOptions = LayoutOptions.FillAndExpand,
                          Children =
                          {
                              NoDataStackLayout,
                              PlaylistListView
                          }
                }
            };

            this.Content = PlaylistScrollView;

        }



        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();

            // A full garbage collection is requested every time the page leaves the screen, after
            // the base handling has run.
            GC.Collect();
        }


    }

    /// <summary>
    /// Grid cell: a green-outlined frame holding the playlist image, above a bold, word-wrapped
    /// name, on a white background with a 10-unit margin.
    /// </summary>
    public class ProfilePlaylistsViewCell : ContentView
    {


        public ProfilePlaylistsViewCell()
        {

           	// Loading and error use the same placeholder, so an image that is still loading and
           	// one that failed look the same.
           	CachedImage img = new CachedImage()
                        {
                            LoadingPlaceholder = "playlist_placeholder.png",
                            ErrorPlaceholder = "playlist_placeholder.png",
                            Aspect = Aspect.AspectFill, 
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

            img.SetBinding(CachedImage.SourceProperty, "PlaylistImage");

		   	Frame frame = new Frame { 
						OutlineColor = IxrirexConstants.IXRIREX_GREEN, 
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HasShadow = false, 
						CornerRadius = 0, 
						Padding = 0,  
						MinimumWidthRequest = 80, 
						MinimumHeightRequest = 80,
						Content = img 
					};
           
           Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                label.SetBinding(Label.TextProperty, "Name");
              
              

              StackLayout stack = new StackLayout
					 {
						 VerticalOptions = LayoutOptions.FillAndExpand,
						 HorizontalOptions = LayoutOptions.FillAndExpand,
						 BackgroundColor = Color.White,
						 Margin = 10,
                         Children = {
                            frame,
                            label
                         }
					 };

            // The frame's width is only known after layout, so the cell listens for its changes to
            // set the height.
            frame.PropertyChanged += profileCellPropertyChanged;

            this.Content = stack;

        }

        private void profileCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only width changes are handled; a width of 115 sets a height request of 115, keeping
            // the image square whatever the column width is.
            if (e.PropertyName == "Width")
            {
                ((Frame)sender).HeightRequest = ((Frame)sender).Width;
            }
        }


    }
}
