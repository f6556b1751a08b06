/*
 * View model for the contact page; CloseCommand pops the top page off the app-wide navigation page
 * held in IxrirexConstants.IXRIREX_NAV_PAGE.
 */
using System;

using XLabs;
using XLabs.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Enums;
using Xamarin.Forms;

namespace IXRIREX
{
	public class ContactUsViewModel : ViewModel
	{
		// REST Client
		private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		public Feedback[] Answers
		{
			get{ return _answers; }
			set { SetProperty(ref _answers, value); }
		}

		private Feedback[] _answers = new Feedback[0];

		public ContactUsViewModel ()
		{
		}

		public Command CloseCommand
		{
			get
			{
				// Each read of CloseCommand builds a new Command instance.
				return new Command(async() => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}
	}
}
