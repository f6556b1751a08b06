/*
 * Builds the header row of a feed entry: a circular profile picture on the left and, to its right,
 * the profile name, a last-logged-on line and a play count with a "Plays" caption. The name, date
 * and play-count texts come from bindings to the FeedItem's properties. The profile picture is set
 * in code whenever the binding context changes. Tapping either the picture or the name sends a
 * "goto-profile" message carrying the item's ProfileId through MessagingCenter, using the shared
 * IxrirexConstants.MESSAGE_PAGE as sender.
 */
using System;
using Xamarin.Forms;
using XLabs.Enums;

using XLabs.Forms.Controls;
using FFImageLoading.Transformations;
using System.Collections.Generic;
using XLabs.Ioc;
using Plugin.MediaManager.Abstractions;
using TwinTechs.Example;
using XLabs;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Rg.Plugins.Popup.Services;
using Plugin.MediaManager.Forms;
using FFImageLoading.Forms;
using Plugin.MediaManager.Abstractions.Enums;
using PushNotification.Plugin.Abstractions;
using Plugin.MediaManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace IXRIREX {
    public class FeedTopViewCell : ContentView {

        CachedImageButton ProfileImage { get; set; }
        XLabs.Forms.Controls.ExtendedButton ProfileName { get; set; }
        Label LastLoggedOn { get; set; }
        Label TrackPlays { get; set; }
        Label TrackPlaysLabel { get; set; }

        FeedItem Item { get; set; }

        /// <summary>
        /// The base call and the image update are queued onto the main thread. Exceptions are
        /// caught and not rethrown.
        /// </summary>
        protected override void OnBindingContextChanged() {
            Device.BeginInvokeOnMainThread( () => {
                try {
                    base.OnBindingContextChanged();

                    Item = this.BindingContext as FeedItem;
                    if(Item != null) {
                        // A null or whitespace ProfileImageUrl shows ProfileDefaultImage.jpg. Any
                        // other value is used as the image source directly.
                        if (!string.IsNullOrWhiteSpace(Item.ProfileImageUrl)) {
                            this.ProfileImage.Source = Item.ProfileImageUrl;
                        } else {
                            this.ProfileImage.Source = "ProfileDefaultImage.jpg";
                        }
                    }

                } catch(Exception) {
                }
            });
        }

        public FeedTopViewCell() {

            double feedPadding = IxrirexConstants.ToPixels(24);

            // The picture is a 64-unit square cut to a circle with a 10-wide border. The same
            // default image serves as both loading and error placeholder, so a missing or failed
            // picture looks the same as a user with no picture.
            ProfileImage = new CachedImageButton() {
                Aspect = Aspect.AspectFill,
                WidthRequest = IxrirexConstants.ToPixels(64),
                HeightRequest = IxrirexConstants.ToPixels(64),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                DownsampleToViewSize = true,
                RetryCount = 0,
                RetryDelay = 250,

                TransparencyEnabled = false,

                LoadingPlaceholder = "ProfileDefaultImage.jpg",
                ErrorPlaceholder = "ProfileDefaultImage.jpg",

                Transformations = new List<FFImageLoading.Work.ITransformation>
                {
                    new CircleTransformation(10, "#41c1b7")
                }
            };

            // Item is read when the tap happens, so the message carries the profile currently
            // bound. The cell itself does not navigate; a subscriber to "goto-profile" elsewhere
            // does.
            ProfileImage.Clicked += (sender, e) => {
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item.ProfileId);
            };

            ProfileName = new XLabs.Forms.Controls.ExtendedButton() {
                BackgroundColor = Color.Transparent,
                FontAttributes = FontAttributes.Bold,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 13,

                BorderColor = Color.Transparent,
                BorderWidth = 0,
                BorderRadius = 0,
                HeightRequest = 15
            };
            ProfileName.SetBinding(ExtendedButton.TextProperty, "ProfileName");
            ProfileName.Clicked += (sender, e) => {
                MessagingCenter.Send<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "goto-profile", Item.ProfileId);
            };

            LastLoggedOn = new Label() {
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontSize = 10,

                // x weeks ago
                Text = "2 days ago"
            };
            // Once a binding context is set, this binding replaces the sample text given above;
            // the same happens for the play count below.
            LastLoggedOn.SetBinding(Label.TextProperty, "LastLoggedOn");
            
            TrackPlays = new Label() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = IxrirexConstants.IXRIREX_GREY,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                Text = "14,897,567"
            };
            TrackPlays.SetBinding(Label.TextProperty, "NumberOfPlays");

            TrackPlaysLabel = new Label() {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 10,
                Text = "Plays"
            };

            // The text column is given the same 64-unit height as the picture so the row lines up.
            RelativeLayout vertReltv = new RelativeLayout() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IxrirexConstants.ToPixels(64)
            };
            vertReltv.Children.Add(
                  ProfileName,
                  Constraint.Constant(0),
                  Constraint.Constant(0));
            // The last-logged-on label sits flush left, directly under the name, with y equal to
            // the name's height.
            vertReltv.Children.Add(
                  LastLoggedOn,
                  Constraint.Constant(0),
                  Constraint.RelativeToView(ProfileName, (parent, sibling) => {
                      return sibling.Height;
                  }));
            // The play count starts at the name's right edge, at the top of the row. Its width is
            // the screen width minus feedPadding, minus the name's right edge, minus 50. For
            // example, a 360-wide screen, padding 24 and name right edge 100 give a width of 186.
            vertReltv.Children.Add(TrackPlays,
                  Constraint.RelativeToView(ProfileName, (parent, sibling) =>
                  {
                      return sibling.Bounds.Right;
                  }),
                  Constraint.Constant(0),
                  Constraint.RelativeToView(ProfileName, (parent, sibling) =>
                  {
                      return AppHelper.ScreenSize.Width - feedPadding - sibling.Bounds.Right - 50;
                  }));
            // The caption uses the count's x and starts one count-height below it. It uses the
            // same width formula, so the caption stays centred under the number.
            vertReltv.Children.Add(TrackPlaysLabel,
                  Constraint.RelativeToView(TrackPlays, (parent, sibling) =>
                  {
                      return sibling.X;
                  }),
                  Constraint.RelativeToView(TrackPlays, (parent, sibling) =>
                  {
                      return sibling.Height;
                  }),
                  Constraint.RelativeToView(ProfileName, (parent, sibling) =>
                  {
                      return AppHelper.ScreenSize.Width - feedPadding - sibling.Bounds.Right - 50;
                  }));

            // The horizontal stack pads feedPadding on the left and right and places the picture
            // before the text column.
            StackLayout feedLayout = new StackLayout() {
                HeightRequest = IxrirexConstants.ToPixels(64),
                Padding = new Thickness(feedPadding, 0, feedPadding, 0),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    ProfileImage, vertReltv
                }
            };
            Content = feedLayout;
        }
    }
}
