/*
 * Shows a horizontal row of like, share, comment and "more" buttons for the FeedItem bound as
 * BindingContext, and keeps the like state in step with the server and with other cells. On each
 * rebind it fills the counts and asks the rest client whether the current user likes the item,
 * discarding the reply if the cell was rebound meanwhile. Tapping like saves or deletes a Like
 * depending on the icon shown, then broadcasts through MessagingCenter. Every cell subscribes to
 * those broadcasts and updates itself when the media id matches its own item. Share and More open
 * action sheets on the parent page, and Comment pushes a CommentPage and follows the item's
 * CommentsCount changes.
 */
using System;
using Xamarin.Forms;
using XLabs.Enums;
using TwinTechs.Extensions;

namespace IXRIREX
{
	/// <summary>
	/// Feed social view cell.
	/// </summary>
	public class FeedSocialViewCell : ContentView
	{
		//rest client
		IIxrirexRestClient RestClient { get; set; }

		//clipboard service
		IClipboardService Clipboard { get; set; }

		//count labels
		Label CountLikesLabel { get; set; }
		Label CountEqqosLabel { get; set; }
		Label CountCommentLabel { get; set; }

		//buttons
		IxrirexIconButton LikedButton { get; set; }
		/// <summary>
		/// Its text is the item's EqqosCount passed through ToSimpleK; its click opens the
		/// Email/Twitter/Facebook/Copy Link action sheet.
		/// </summary>
		IxrirexIconButton ShareButton { get; set; }
		/// <summary>
		/// Its text is CommentsCount passed through ToSimpleK, set on bind and refreshed by
		/// OnItemPropertyChanged once the comment page has been opened.
		/// </summary>
		IxrirexIconButton CommentButton { get; set; }
		/// <summary>
		/// Its click offers Report/Flag, which reports FeedItemId, and Block User, which blocks the
		/// original media's user id.
		/// </summary>
		IxrirexIconButton MoreButton { get; set; }

		//social buttons layout
		StackLayout SocialButtonsLayout { get; set; }

		//feed item
		FeedItem Item { get; set; }

		/// <summary>
		/// Call when [binding context changed].
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			// The whole rebind is queued on the UI thread as an async lambda, so awaiting GetLike
			// does not block the caller and every control write happens on the main thread.
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Any exception while rebinding, including one from the rest call, stops the
				// update at that point and leaves whatever was already written to the buttons.
				try
				{
					//base
					base.OnBindingContextChanged();

					//get our item
					Item = BindingContext as FeedItem;

					//check it
					if (Item != null)
					{
						//share count
						ShareButton.Text = IxrirexConstants.ToSimpleK(Item.EqqosCount);

						//comments count
						CommentButton.Text = IxrirexConstants.ToSimpleK(Item.CommentsCount);

						//get track liked
						FeedItem item = Item;
						// Item is copied to a local before the await because a recycled cell can
						// get a new BindingContext while GetLike runs; the comparison below then
						// drops a reply that belongs to the previous item.
						item.TrackLiked = await RestClient.GetLike(new Like { MediaId = item?.FeedItemId, UserId = IxrirexConstants.USER_ID });

						//skip if the cell was rebound meanwhile
						if (item != Item)
							return;

						//check it
						if (!String.IsNullOrWhiteSpace(Item?.TrackLiked?.Id))
						{
							LikedButton.IconColor = IxrirexConstants.IXRIREX_RED;
							// The Icon string itself serves as the like flag for this cell, so
							// these assignments decide what the next click does.
							LikedButton.Icon = "\uF004";
						}
						else
						{
							// Not-liked state: an empty or missing TrackLiked Id gives the icon
							// that the click handler compares against to choose SaveLike.
							LikedButton.IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
							LikedButton.Icon = "\uF08A";
						}

						//likes count
						LikedButton.Text = IxrirexConstants.ToSimpleK(Item.LikesCount);
					}
				}
				catch (Exception)
				{
				}
			});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IXRIREX.FeedSocialViewCell"/> class.
		/// </summary>
		public FeedSocialViewCell(IIxrirexRestClient rest, IClipboardService clip)
		{
			//save
			RestClient = rest;
			// Used only by the Copy Link choice of the share sheet.
			Clipboard = clip;

			//init the buttons
			LikedButton = new IxrirexIconButton
			{
				Text = " ",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 10,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				BorderRadius = 0,
				BorderWidth = 0,
				IconSize = IxrirexConstants.ToPixelsFloat(48),
				Icon = "\uF08A",
				IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY
			};

			//liked
			LikedButton.Clicked += delegate
			{
				//move to mains thread
				Device.BeginInvokeOnMainThread(async () =>
			   {
					//check which icon is being shown
					if (LikedButton.Icon.Equals("\uF08A"))
					{
						//track the like event
						Xamarin.Forms.MessagingCenter.Send<ApplicationMessagingPage,IxrirexMixEvent>(ApplicationMessagingPage.Page,"mix-event",new IxrirexMixEvent { EventType = IxrirexMixEventType.Like });
						
						//get like
						Like like = Item.TrackLiked;

						//check it
						if (like == null || String.IsNullOrWhiteSpace(Item.TrackLiked.Id))
						{
							//set new like
							like = new Like { UserId = IxrirexConstants.USER_ID, MediaId = Item.FeedItemId, MediaByUserId = Item.ProfileId };
						}
			
			//save it
						Item.TrackLiked = await RestClient.SaveLike(like);
			
			//broadcast you like it
						Xamarin.Forms.MessagingCenter.Send<MessagingPage, FeedItem>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED, Item);

			//yea its a hack but this is needed
						Device.StartTimer(TimeSpan.FromMilliseconds(250), () => { Xamarin.Forms.MessagingCenter.Send<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_LIKED, Item.TrackLiked); return false; });
						
						//likes count
						Item.LikesCount = Item.TrackLiked.MediaLikes;

						//update
						LikedButton.Text = IxrirexConstants.ToSimpleK(Item.LikesCount);
					}
					else
					{
						//unlike
						Item.TrackLiked = await RestClient.DeleteLike(Item.TrackLiked);

						//broadcast you dont like it
						Xamarin.Forms.MessagingCenter.Send<MessagingPage, Like>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_UNLIKED, Item.TrackLiked);
						// This second message reuses the UNLIKED key with a FeedItem payload.
						// MessagingCenter tells subscriptions apart by payload type, so the Like
						// subscriptions in this class receive only the previous send.
						Xamarin.Forms.MessagingCenter.Send<MessagingPage, FeedItem>(IxrirexConstants.MESSAGE_PAGE, IxrirexConstants.FEED_ITEM_UNLIKED, Item);

						//likes count
						Item.LikesCount = Item.TrackLiked.MediaLikes;

						//update
						LikedButton.Text = IxrirexConstants.ToSimpleK(Item.LikesCount);
					}
			   });
			};

			//liked
			Xamarin.Forms.MessagingCenter.Subscribe<MessagingPage, Like>(this, IxrirexConstants.FEED_ITEM_LIKED, (sender, arg) =>
			{
				//check
				if (Item != null && arg.MediaId == Item.FeedItemId)
				{
					// The handler can run off the UI thread, so the control changes are queued.
					// Because each cell subscribes with itself as subscriber, every cell showing
					// the same FeedItemId picks this up. After a save, this includes the Like sent
					// by the one-shot 250 ms timer, which fires once because its callback returns
					// false.
					Device.BeginInvokeOnMainThread(() =>
					{
						//update
						LikedButton.IconColor = IxrirexConstants.IXRIREX_RED;
						// Switching to this icon makes the next tap on this cell take the delete
						// branch.
						LikedButton.Icon = "\uF004";
						// The broadcast Like is kept so that a later DeleteLike receives the saved
						// record with its Id.
						Item.TrackLiked = arg;
					});
				}
			});
			//unliked
			Xamarin.Forms.MessagingCenter.Subscribe<MessagingPage, Like>(this, IxrirexConstants.FEED_ITEM_UNLIKED, (sender, arg) =>
			{
				//check
				if (Item != null && arg.MediaId == Item.FeedItemId)
				{
					// Mirror of the liked subscription: it matches on MediaId, and the update is
					// marshalled to the UI thread.
					Device.BeginInvokeOnMainThread(() =>
				   	{
						//update
						LikedButton.IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY;
						LikedButton.Icon = "\uF08A";
						// The replacement Like has no Id. The click handler therefore builds a new
						// Like that also carries MediaByUserId instead of resending this one.
						Item.TrackLiked = new Like { MediaId = Item.FeedItemId, UserId = IxrirexConstants.USER_ID };
				   });
				}
			});


			//ixrirex
			ShareButton = new IxrirexIconButton
			{
				Text = "1.1k",
				FontSize = 12,
				Icon = "\uF1E0",
				IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				BackgroundColor = Color.Transparent,
				IconSize = IxrirexConstants.ToPixelsFloat(48),
				Orientation = ImageOrientation.ImageToLeft
			};

			//clickit
			ShareButton.Clicked += async delegate
			{
                //get user
                User ProfileUser = await RestClient.GetUser(IxrirexConstants.USER_ID);

                //share
                string action = await ((ContentPage)this.GetParentPage()).DisplayActionSheet("Share/IXRIREX?", "Cancel", null, "Email", "Twitter", "Facebook", "Copy Link");

                //check it
                if (action != null && action.Equals("Email"))
                {
                    //email it
                    Device.OpenUri(new Uri("mailto:" + ProfileUser.Email + "?bcc=noreply@soundloft.example&subject=Soundloft producer can you help?"));
                }
                else if (action != null && action.Equals("Twitter"))
                {
                    //open up twitter
                    Device.OpenUri(new Uri(IxrirexConstants.IXRIREX_API_URL + String.Format("/share?uid={0}&tid={1}&a={2}", IxrirexConstants.USER_ID, Item.FeedItemId, action)));

                    //success
                    IxrirexConstants.Toast(ToastType.SUCCESS, "Shared On Twitter", 2);
                }
                else if (action != null && action.Equals("Facebook"))
                {
                    //open up facebook
                    Device.OpenUri(new Uri(IxrirexConstants.IXRIREX_API_URL + String.Format("/share?uid={0}&tid={1}&a={2}", IxrirexConstants.USER_ID, Item.FeedItemId, action)));

                    //success
                    IxrirexConstants.Toast(ToastType.SUCCESS, "Shared On Facebook", 2);
                }
                else if (action != null && action.Equals("Copy Link"))
                {
                    //copy link
                    Clipboard.CopyToClipboard(IxrirexConstants.IXRIREX_API_URL + String.Format("/share?uid={0}&tid={1}&a={2}", IxrirexConstants.USER_ID, Item.FeedItemId, System.Net.WebUtility.UrlEncode(action)));

                    //success
                    IxrirexConstants.Toast(ToastType.SUCCESS, "Link Copied", 2);
                }
			};

			//comment
			CommentButton = new IxrirexIconButton
			{
				Text = "1.1k",
				FontSize = 12,
				Icon = "\uF075",
				IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				BackgroundColor = Color.Transparent,
				IconSize = IxrirexConstants.ToPixelsFloat(48),
				Orientation = ImageOrientation.ImageToLeft
			};

			//clickit
			CommentButton.Clicked += async delegate
			{
				//listen for comments count changed
				Item.PropertyChanged += OnItemPropertyChanged;

				//push comment page
				await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(new CommentPage(Item));
			};

			//more
			MoreButton = new IxrirexIconButton
			{
				Icon = "\uF141",
				IconColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				BackgroundColor = Color.Transparent,
				IconSize = IxrirexConstants.ToPixelsFloat(48),
				Orientation = ImageOrientation.ImageToLeft
			};

			//clickit
			MoreButton.Clicked += async delegate
			{
				//options
				string action = await ((ContentPage)this.GetParentPage()).DisplayActionSheet("", "Cancel", null, "Report/Flag", "Block User");

				//check it
				if (action != null && action.Equals("Report/Flag"))
				{
					//report
					await RestClient.ReportMedia(Item?.FeedItemId);

					//warn
					IxrirexConstants.Toast(ToastType.WARN, Item.ProfileName + " Reported!", 2);
				}
				else if (action != null && action.Equals("Block User"))
				{
					//block
					await RestClient.BlockUser(Item?.OriginalMedia?.User?.Id);

					//warn
					IxrirexConstants.Toast(ToastType.WARN, Item.ProfileName + " Blocked!", 2);
				}
			};

			//init the social buttons layout
			SocialButtonsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0),
				Children =
				{
					new StackLayout
					{
						// The three buttons sit in StartAndExpand wrappers and More sits in an
						// EndAndExpand wrapper, so spare width is shared between the wrappers and
						// More keeps to the right edge of its slot.
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Children = { LikedButton }
					},
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Children = { ShareButton }
					},
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Children = { CommentButton }
					},
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Children = { MoreButton }
					}
				}
			};

			//set as content
			Content = SocialButtonsLayout;
		}

		/// <summary>
		/// Call when a property of the item changed.
		/// </summary>
		void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			//check it
			if (e != null && "CommentsCount".Equals(e.PropertyName))
			{
				//update it
				CommentButton.Text = IxrirexConstants.ToSimpleK(Item.CommentsCount);
			}
		}
	}
}
