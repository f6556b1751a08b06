using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Enums;
using XLabs.Forms.Controls;
using FFImageLoading.Svg.Forms;


namespace IXRIREX
{
	public class SignUpPhonoNoVerificationPage : BaseView, IAnimationPage
	{
		#region UI Properties
		SignUpHeaderBar HeaderBar;

		CustomButton VerifyCodeButton { get; set; }

		CustomEntry PhoneCode { get; set; }

		SignUpBottomBar BottomBar { get; set;}

		XLabs.Forms.Controls.ExtendedButton BackButton { get; set; }


		#endregion


		IIxrirexRestClient RestClient;

		public ActivityIndicator Indicator;

		public IPageAnimation PageAnimation
		{
			get
			{
				return new SlidePageAnimation
				{
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromRight

				};
			}
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect ();
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}
