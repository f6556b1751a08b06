/*
 * Builds a page offering ways to share the app, laid out as a three-column grid of tiles above
 * Copy link and Done buttons. ShareApps is the item type, and ShareAppViewCell draws one item by
 * binding to its AppImage and AppText. PromoteSongPageViewModel supplies the AppsList collection
 * and the commands, which the page binds to by name. The list is filled from OnViewAppearing while
 * it is still empty, and every tile tap runs the same share command whichever tile was tapped. The
 * navigation bar text is white while the page is shown and is set back to black when the page goes
 * away.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using System;
using System.Collections.ObjectModel;
using TwinTechs.Extensions;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace IXRIREX
{
    /// <summary>
    /// One tile's data; the property names are the binding paths the cell uses, so renaming them
    /// leaves the tiles empty without any error.
    /// </summary>
    public class ShareApps
    {
        public ImageSource AppImage { get; set; }
        public string AppText { get; set; }
    }

    #region ShareAppViewCell
    /// <summary>
    /// The FlowListView creates one of these for each item, with that ShareApps object as its
    /// binding context.
    /// </summary>
    public class ShareAppViewCell : ContentView
    {
        public ShareAppViewCell()
        {
            var image = new SvgCachedImageButton
            {
                LoadingPlaceholder = "loading.jpg",
                ErrorPlaceholder = "not_found.jpg",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Bound by path to ShareApps.AppImage; the placeholders show while the image loads and
            // when loading fails.
            image.SetBinding(CachedImage.SourceProperty, "AppImage");

            var frameMain = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 0,
                Padding = 0,
                MinimumWidthRequest = 80,
                MinimumHeightRequest = 80,
                Content = image
            };

            var lblName = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };

            lblName.SetBinding(Label.TextProperty, "AppText");

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 10,
                BackgroundColor = Color.White,
                WidthRequest = 100,
                Children =
                {
                    frameMain,lblName
                }
            };

            // The frame's width is only known after layout, so it listens for its own width
            // changes in order to become square.
            frameMain.PropertyChanged += AppCellPropertyChanged;
            this.Content = mainLayout;
        }

        /// <summary>
        /// Copies each new width into HeightRequest, so a frame laid out 80 wide asks for a height
        /// of 80. This keeps the image tile square whatever column width the grid gives it.
        /// </summary>
        void AppCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                (sender as Frame).HeightRequest = (sender as Frame).Width;
            }
        }
    }
    #endregion

    public class PromoteSongPageViewModel : ViewModel
    {
        /// <summary>
        /// Created with the view model, so the page can bind to AppsList before any items are
        /// added.
        /// </summary>
        ObservableCollection<ShareApps> appsList = new ObservableCollection<ShareApps>();
        public PromoteSongPageViewModel()
        {
        }

        public ObservableCollection<ShareApps> AppsList
        {
            get { return appsList; }
            set { SetProperty(ref appsList, value); }
        }

        /// <summary>
        /// Each read builds a new Command, and the page reads it once when the binding is set up.
        /// Done pops this page off the shared navigation page.
        /// </summary>
        public Command DoneCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }

        /// <summary>
        /// Copies a fixed app link, and does nothing when the platform reports no clipboard
        /// support.
        /// </summary>
        public Command CopyLinkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (CrossShare.Current.SupportsClipboard)
                    {
                        string link = "https://itunes.apple.com/app/idAPP_STORE_ID";
                        await CrossShare.Current.SetClipboardText(link);
                    }
                });
            }
        }

        /// <summary>
        /// The command takes no parameter, so the tapped tile is ignored. Every tap opens the
        /// platform share dialog with the same text, title and URL.
        /// </summary>
        public Command AppTappedCommand
        {
            get
            {
                return new Command(() =>
                {
                    CrossShare.Current.Share(new ShareMessage
                    {
                        Text = "Hey, come rap on this 🔥🔥🔥 beat with me! https://share.example/app ",
                        Title = "Instrumental.ly Rap Maker",
                        Url = "https://share.example/app"
                    });
                });
            }
        }

        /// <summary>
        /// The list is filled only while it is empty, so coming back to the page does not add the
        /// apps a second time. Because the collection is observable, the bound grid picks up the
        /// items as they are added.
        /// </summary>
        public override void OnViewAppearing()
        {
            if (AppsList.Count == 0)
            {
                IxrirexConstants.AddAll(AppsList, IxrirexConstants.AddSharingApps());
            }
        }

        public override void OnViewDisappearing()
        {
            
        }
    }

    /// <summary>
    /// From top to bottom it shows a 38-unit white toolbar strip, the title, and the tile grid with
    /// the two buttons under it. Bindings go by name, so the binding context must be a
    /// PromoteSongPageViewModel for the tiles and buttons to work. PageAnimation slides the page in
    /// from the bottom.
    /// </summary>
    public class PromoteSongPage : BaseView, IAnimationPage
    {
        //Animation stuff
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation()
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

        FlowListView AppsListView { get; set; }

        public PromoteSongPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var layoutToolbar = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.ToPixels(38),
                BackgroundColor = Color.White
            };

            StackLayout name = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "Promote Your Song",
                        FontSize = 18,
                        FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
                        TextColor = IxrirexConstants.IXRIREX_BLACK,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            };

            // Shows three tiles per row, each row 160 units high; the 70-unit top margin leaves
            // space between the title and the first row.
            AppsListView = new FlowListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 70, 0, 15),
                FlowColumnCount = 3,
                FlowColumnTemplate = new DataTemplate(typeof(ShareAppViewCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 160,
            };

            AppsListView.SetBinding(FlowListView.FlowItemsSourceProperty, "AppsList");
            AppsListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "AppTappedCommand");

            var copyLink = new Button
            {
                Text = "Copy link",
                TextColor = IxrirexConstants.IXRIREX_BLUE,
                BackgroundColor = Color.White,
                BorderRadius = 0,
                VerticalOptions = LayoutOptions.End,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                FontSize = 16
            };
            copyLink.SetBinding(Button.CommandProperty, "CopyLinkCommand");

            var done = new Button
            {
                Text = "Done",
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                BorderRadius = 0,
                VerticalOptions = LayoutOptions.End,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };
            done.SetBinding(Button.CommandProperty, "DoneCommand");

            // The inner button stack uses EndAndExpand, which pushes the two buttons to the bottom
            // of the page below the grid.
            StackLayout mainLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    AppsListView,
                    new StackLayout
                    {
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children =
                        {
                            copyLink,
                            done
                        }
                    }
                }
            };

            StackLayout mainMainLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    layoutToolbar,
                    name,
                    mainLayout
                }
            };

            this.Content = mainMainLayout;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Sets white bar text while this page shows, and OnDisappearing sets it back to black. The
        /// null check covers the case where no navigation parent is found.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage navPage = this.GetNavigationParentPage();
            if (navPage != null)
            {
                navPage.BarTextColor = Color.White;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection each time the page is hidden, before the bar colour
            // is restored.
            System.GC.Collect();
            NavigationPage navPage = this.GetNavigationParentPage();
            if (navPage != null)
            {
                navPage.BarTextColor = Color.Black;
            }
        }
    }
}
