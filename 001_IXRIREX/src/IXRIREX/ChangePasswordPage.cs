/*
 * Builds a change-password screen entirely in code: a white top bar with a back arrow, a centred
 * title and an empty right-hand slot, a grey rule, and a scrollable form with three masked entries
 * above a Save button. The page holds no logic of its own. Every value, trigger and command comes
 * from bindings by property name (BackCommand, OldPassword, NewPassword, ConfirmPassword, their
 * Triggers, SaveCommand, IsSaveButtontActive). These resolve only once a BindingContext exposing
 * those names is set, and this constructor sets none. Each time the page disappears it wipes the
 * three entries.
 */
using System;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    /// <summary>
    /// Implements IAnimationPage so the page supplies its own transition through PageAnimation.
    /// </summary>
    public class ChangePasswordPage : BaseView, IAnimationPage
    {		
        #region properties

        CustomButton SaveButton {get;set;}
        CustomEntry OldPasswordEntry { get; set; }
        CustomEntry NewPasswordEntry { get; set; }
        CustomEntry ConfirmPasswordEntry { get; set; }
        /// <summary>
        /// Slides in from the right with the short duration; the animation object is created once
        /// per page instance and cannot be replaced.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };


        #endregion

        public ChangePasswordPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // Hides the platform navigation bar; the hand-built top bar below stands in for its
            // back button and title.
            NavigationPage.SetHasNavigationBar(this, false);

            var topBarContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.ToPixels(38),
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        Padding = new Thickness(20, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label
                        {
                                Text = "Change Password",
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                                HorizontalTextAlignment = TextAlignment.Center
                                }
                            }
                        }
                    }
            };

            // Empty 50x50 view placed in the right-hand slot of the top bar; it draws nothing but
            // occupies space opposite the back arrow.
            var test2view = new ContentView();
            test2view.HeightRequest = 50;
            test2view.WidthRequest = 50;

            var test2image = new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                Source = IxrirexConstants.GREYBACK,
                HeightRequest = 20,
                WidthRequest = 20
            };

            var buttoncontent = new ContentViewButton
            {
                Content = test2image,
                Padding = new Thickness(0, 10, 10, 10)   
            };
            // Tapping the back arrow runs the context's BackCommand; if the context has no such
            // property, the binding fails silently and the tap does nothing.
            buttoncontent.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            // Three horizontal slots with zero spacing: the back arrow at the start, the title
            // stack centred and expanding, and the empty view at the end.
            var topbar1 = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 5, 0, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                BackgroundColor = Color.White,
                Children =  {   new StackLayout {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
                        Children = { buttoncontent }
                    },new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = { topBarContent },
                    },new StackLayout {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                        Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
                        Children = { test2view }
                    } 
                }
            };

            var boxView = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 2,
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY
            };

            // The 25-unit top and bottom margins set this entry apart from the top bar and from
            // the new-password pair below it.
            OldPasswordEntry = new CustomEntry
            {
                HasBorder = true,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
                Placeholder = "Enter Old Password",
				FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 25, 0, 25),
                HorizontalTextAlignment = TextAlignment.Center,
                IsPassword = true,
				TextColor = IxrirexConstants.IXRIREX_BLACK
            };

            OldPasswordEntry.SetBinding(CustomEntry.TextProperty, "OldPassword");
            // Triggers come from the bound context rather than being declared here, so the context
            // decides how the entry's appearance reacts.
            OldPasswordEntry.SetBinding(CustomEntry.TriggersProperty, "OldPasswordTriggers");

            NewPasswordEntry = new CustomEntry
            {
                HasBorder = true,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
                Placeholder = "Enter New Password",
				FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                IsPassword = true,
				TextColor = IxrirexConstants.IXRIREX_BLACK
            };

            NewPasswordEntry.SetBinding(CustomEntry.TextProperty, "NewPassword");
            NewPasswordEntry.SetBinding(CustomEntry.TriggersProperty, "NewPasswordTriggers");

            ConfirmPasswordEntry = new CustomEntry
            {
                HasBorder = true,
                BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
                Placeholder = "Enter New Password, Again",
				FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                IsPassword = true,
				TextColor = IxrirexConstants.IXRIREX_BLACK
            };

            ConfirmPasswordEntry.SetBinding(CustomEntry.TextProperty, "ConfirmPassword");
            ConfirmPasswordEntry.SetBinding(CustomEntry.TriggersProperty, "ConfirmPasswordTriggers");
         
			// Starts disabled so Save cannot be pressed before the binding supplies
			// IsSaveButtontActive.
			SaveButton = new CustomButton {
					Text = "Save",
					TextColor = Color.White,
					FontSize = 16,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
					BorderColor = Color.Transparent,
					Margin = new Thickness(0, 20, 0, 20),
					IsEnabled = false
			};

			SaveButton.SetBinding(Button.CommandProperty, "SaveCommand");
			// Two-way, so the source value replaces the initial false once a context is set, and
			// changes made to IsEnabled on the button flow back to IsSaveButtontActive.
			SaveButton.SetBinding(Button.IsEnabledProperty, "IsSaveButtontActive", BindingMode.TwoWay);



            // Form column with 20-unit side margins and no spacing, so the per-entry margins alone
            // set the vertical gaps.
            var main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(20, 0, 20, 0)
                    };

			main.Children.Add(OldPasswordEntry);
			main.Children.Add(NewPasswordEntry);
			main.Children.Add(ConfirmPasswordEntry);
			main.Children.Add(SaveButton);


            // Stacks the top bar, the 2-unit grey rule and the form; the form sits in a ScrollView
            // so it can still be reached when the screen is shorter than the form.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { topbar1, boxView, new ScrollView
                    {
                        Content = main
                    }
                }
            };
        }

        /// <summary>
        /// Clears the typed passwords whenever the page leaves the screen. If CustomEntry keeps
        /// Entry's default two-way Text binding, the bound OldPassword, NewPassword and
        /// ConfirmPassword values are emptied too, so the fields are blank if the page is shown
        /// again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            OldPasswordEntry.Text = string.Empty;
            NewPasswordEntry.Text = string.Empty;
            ConfirmPasswordEntry.Text = string.Empty;
            // Forces a full garbage collection each time the page disappears.
            GC.Collect();
        }

        /// <summary>
        /// The page takes no action when its slide animation starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) { }

        public void OnAnimationFinished(bool isPopAnimation) { }

    }

}
