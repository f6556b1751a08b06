/*
 * Draws one row of the artist list: a serial number, a round artist picture, the name above a
 * yesterday's-plays count, and a follow toggle. A thin grey line runs under the row.
 * InitializeCell builds these views once and keeps the picture, labels and button in properties.
 * SetupCell dereferences FollowButton, so it must run after InitializeCell; it sets the toggle
 * from the current user's following list. Clicking the button flips only the button's own on/off
 * state. The next SetupCell recomputes that state from CURRENT_USER.
 */
using System;
using TwinTechs.Controls;
using TwinTechs.Example;
using Xamarin.Forms;
namespace IXRIREX
{
    public class ArtistListViewCell : FastCell
    {
        #region "Interface Definitions"

        public IxrirexCircleImage ArtistImage { get; set; }
        public Image PlayImage { get; set; }
        public Image PauseImage { get; set; }
        public Label NameLabel { get; set; }
        public Label TotalPlaysLabel { get; set; }
        /// <summary>
        /// All of these are null until InitializeCell assigns them. The click handler and SetupCell
        /// both use FollowButton.
        /// </summary>
        public CustomButton FollowButton { get; set; }
        #endregion
        public ArtistListViewCell()
        {
        }
        /// <summary>
        /// Flips the toggle: off goes on ("following", white on green) and on goes off ("follow",
        /// green on white). Exceptions from the toggle are discarded.
        /// </summary>
        void FollowUnFollowViewTGR_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!FollowButton.IsOn)
                {
                    FollowButton.TurnOn();
                }
                else
                {
                    FollowButton.TurnOff();
                }
            }
            catch (Exception)
            {
            }
        }

        #region implemented abstract members of FastCell
        /// <summary>
        /// The grid has three Auto columns, sized to the number, picture and name. The last, Star
        /// column takes the remaining width for the follow button, and EndAndExpand pushes the
        /// button to the right edge.
        /// </summary>
        protected override void InitializeCell()
        {
            // Content placement logic
            var gridLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 5,
                Padding= new Thickness(5,10,10,5)
            };
            // Width is a ninth of the screen, 40 on a 360-wide screen, so numbers line up across
            // rows.
            var srNoLbl = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                WidthRequest = AppHelper.ScreenSize.Width/9 
            };
            srNoLbl.SetBinding(Label.TextProperty, "SerialNo", BindingMode.OneWay);
            // The picture is square, with each side a sixth of the screen width: 60 on a 360-wide
            // screen. ArtistPage adds 20 to this for the row height.
            var imageSize = AppHelper.ScreenSize.Width / 6;
            var imageSize2 = imageSize;
            ArtistImage = new IxrirexCircleImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = imageSize2,
                WidthRequest = imageSize
            };
            // The bound item's Image feeds the cached-image source property one way.
            ArtistImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Image", BindingMode.OneWay);
            // At proportional position 0,0 the picture stays in the top-left of its wrapper at its
            // absolute size.
            AbsoluteLayout.SetLayoutBounds(ArtistImage, new Rectangle(0, 0, imageSize, imageSize2));
            AbsoluteLayout.SetLayoutFlags(ArtistImage, (AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional));
            var artistImageLayout = new AbsoluteLayout{Children = { ArtistImage}};
            NameLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Long names are cut at the end rather than wrapped.
            NameLabel.SetBinding(Label.TextProperty, "Name", BindingMode.OneWay);
            TotalPlaysLabel = new Label
            {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // stringFormat turns a TotalPlays of 1200 into "1200 Plays Yesterday".
            TotalPlaysLabel.SetBinding(Label.TextProperty, "TotalPlays", BindingMode.OneWay, stringFormat: "{0} Plays Yesterday");
            var nameLayout = new StackLayout { Orientation = StackOrientation.Vertical,Padding= new Thickness(5,5,0,5), Children = { NameLabel, TotalPlaysLabel } };
            // The on and off states each have their own text and colours: "following" white on
            // green, or "follow" green on white with a green border.
            FollowButton = new CustomButton
            {
                AlloToggle = true,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 1.5,
                BorderRadius = 5,
                BorderColor = IxrirexConstants.IXRIREX_GREEN,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 30,
                OnText = "following",
                OnTextColor = Color.White,
                OnBackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                OffText = "follow",
                OffTextColor= IxrirexConstants.IXRIREX_GREEN,
                OffBackgroundColor = Color.White
            };
            FollowButton.SetBinding(Label.ClassIdProperty, "IsFollowing", BindingMode.OneWay);
            // Wired once here. The handler only changes the button; nothing is written back to the
            // User or CURRENT_USER.
            FollowButton.Clicked += FollowUnFollowViewTGR_Clicked;
            // Column indexes match the grid definitions: number 0, picture 1, name 2, button 3,
            // all in row 0.
            gridLayout.Children.Add(srNoLbl, 0, 0);
            gridLayout.Children.Add(artistImageLayout, 1, 0);
            gridLayout.Children.Add(nameLayout, 2, 0);
            gridLayout.Children.Add(FollowButton, 3, 0);
            // The 1-unit BoxView under the grid is the row separator.
            View = new StackLayout()
            {
                Children = {
                    gridLayout,
                    new BoxView()
                    {
                        HeightRequest=1,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        VerticalOptions=LayoutOptions.Center,
                        BackgroundColor=IxrirexConstants.IXRIREX_LIGHTER_GREY
                    }
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            View.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        #endregion
        #region "Methods"
        /// <summary>
        /// Runs for both new and recycled cells. The toggle is set from data each time, so a reused
        /// cell does not keep the previous artist's state.
        /// </summary>
        protected override void SetupCell(bool isRecycled)
        {
            // Any binding context that is not a User, including null, leaves the button off.
            var artist = BindingContext as User;
            // A missing CURRENT_USER or FollowingUsers becomes null through ?., and "== true"
            // treats that as not following. Example: for artist Id 42, a FollowingUsers entry
            // whose Following is 42 turns the button on.
            if (artist != null && IxrirexConstants.CURRENT_USER?.FollowingUsers?.Exists(P => P.Following == artist.Id) == true)
            {
                FollowButton.TurnOn();
            }
            else
            {
                FollowButton.TurnOff();
            }
        }
        #endregion
        #region "Events"
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
        #endregion
    }
}
