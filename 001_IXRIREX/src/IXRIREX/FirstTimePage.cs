/*
 * Asks the user to pick favourite tags from a two-column grid of tiles and saves the choices when
 * Done is tapped. The grid is bound to the "Tags" property of the binding context, and tapping a
 * tile flips that tag's IsChecked flag. Done hands the selection to the FirstTimePageViewModel and
 * then pops the page, so the binding context must be that view model before the button is tapped.
 * A relative layout stacks the heading, the grid, and a translucent bar near the bottom that holds
 * the Done button. Each time the page appears, it sends a screen event for analytics through the
 * messaging centre.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
  
    public class FirstTimePage : BaseView
    {
        public FirstTimePage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            NavigationPage.SetHasNavigationBar(this, false);
            // Top padding is 25 on iOS and 20 on the other platforms; the 10 on each side is why
            // widths below take 20 or add 10.
            Padding = new Thickness(10, Device.OnPlatform<int>(25, 20, 20), 10, 5);

            ExtendedLabel tagsLabel = new ExtendedLabel
            {
                Text = "TELL US WHAT TAGS YOU LIKE",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT - 30
            };

            
            GridViewExtended grid = new GridViewExtended
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
             
                MaxItemsPerRow = 2,
                IsScrollEnabled = true,
                ItemHeight = 140,
                ItemWidth = 140,
                ContentPaddingTop = 0,
                ContentPaddingBottom = 0,
                ContentPaddingLeft = 0,
                ContentPaddingRight = 0,
                Padding = new Thickness(0, 0, 0, 0),
                ItemTemplate = new DataTemplate(typeof(FirstTimeGridCell))
            };

            grid.SetBinding(GridViewExtended.ItemsSourceProperty, "Tags");
            // Each tap toggles the tag, so tapping a tile twice clears it again; every item in the
            // grid must be a Tag.
            grid.ItemSelected += (object sender,XLabs.GridEventArgs<object> e)=> {
                (e.Value as Tag).IsChecked = !(e.Value as Tag).IsChecked;
            };
  
            var gapeCover = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = Color.FromRgba(0, 0, 0, 150),
                HeightRequest = 90,
            };
            
            var doneButton = new Button()
            {
                Text = "Done",
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                WidthRequest = 100,
                BorderColor = IxrirexConstants.IXRIREX_GREEN

            };
            doneButton.Clicked += async(object sender, System.EventArgs e) =>
            {
                (BindingContext as FirstTimePageViewModel).SaveSelection();
                await this.Navigation.PopAsync();
            };
         


            RelativeLayout rl = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Screen width minus 20 matches the width left inside the 10-unit side padding.
            rl.Children.Add(tagsLabel,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(TwinTechs.Example.AppHelper.ScreenSize.Width - 20)
            );
            rl.Children.Add(grid,
                Constraint.Constant(0),
                Constraint.RelativeToView(tagsLabel, (parent, sibling) => sibling.Bounds.Bottom),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.Constant(TwinTechs.Example.AppHelper.ScreenSize.Height - 100)
                );
            rl.Children.Add(gapeCover,
                Constraint.Constant(-10),
           Constraint.RelativeToParent(parent => parent.Bounds.Bottom - 80),
                Constraint.Constant(TwinTechs.Example.AppHelper.ScreenSize.Width)
            );
            rl.Children.Add(doneButton,
                Constraint.RelativeToView(gapeCover, (p, s) =>
                {
                    // With the 100-wide button this leaves a 10-unit gap on the right: on a
                    // 375-wide screen the bar's right edge is 365, so the button spans 255 to 355.
                    return s.Bounds.Right - 110;
                }),
                Constraint.RelativeToView(gapeCover, (p, s) =>
                {

                    return s.Bounds.Top + 10;
                })

                );

        
            this.Appearing += (sender, e) =>
            {// page appeared and send analytics
                MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent
                {
                    EventType = IxrirexMixEventType.Screen,
                    Properties = new Dictionary<string, object>
                    {
                        {"page","feed"}
                    }
                });
            };

            Content = rl;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            System.GC.Collect();
        }


    }
}
