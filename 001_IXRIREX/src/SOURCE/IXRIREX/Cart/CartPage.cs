/*
 * Builds a cart page that shows only a placeholder label. On each appearance it borrows a toolbar
 * passed in from outside. The toolbar is reset, retitled and inserted at the top of the outer
 * layout when the page appears, then removed when the page disappears, so one toolbar instance can
 * move between pages. The bottom bar parameter is not used here.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class CartPage : BaseView
	{
		public CartPage(TopToolbar topToolbar, BottomBar bottomBar)
		{
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            BindingContext = new CartViewModel();

            var layout = new StackLayout 
			{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{					
					new StackLayout
					{
                        Padding = new Thickness(10,10,10,0),
                        
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
 						VerticalOptions = LayoutOptions.FillAndExpand,

                        Children =
						{
							new Label
							{
								Text = "Coming Soon...",

								TextColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                            }
						}
					}
				}
			};

			Content = layout;

			this.Appearing += (sender, e) =>
			{
                topToolbar.RestoreTitleFontSize();

                topToolbar.ResetIcons();
                topToolbar.TitleLabel.Text = "CART";
                topToolbar.Show();
                // Index 0 puts the toolbar above the placeholder stack. The Disappearing handler
                // must remove it again, or the next Appearing would insert the same view a second
                // time.
                layout.Children.Insert(0, topToolbar);
                MessagingCenter.Send<ApplicationMessagingPage, IxrirexMixEvent>(ApplicationMessagingPage.Page, "mix-event", new IxrirexMixEvent { IsAppearing = true });


            };

			this.Disappearing += (sender, e) => 
			{
				layout.Children.Remove(topToolbar);
				GC.Collect();
			};

		}
	}
}
