/*
 * Backs FeedbackPage, holding one Feedback slot per question in Answers and exposing commands to
 * send the answers or close the page. Sending posts each non-empty answer in turn and stops at the
 * first reply without an id. On success it clears Answers, pops the navigation page and shows a
 * thank-you toast.
 */
using System;
using IXRIREX;
using Xamarin.Forms;
using XLabs;
using XLabs.Data;
using XLabsFormsMvvmViewModel = XLabs.Forms.Mvvm.ViewModel;

namespace IXRIREX{
    public class FeedbackViewModel: XLabsFormsMvvmViewModel
    {
		private readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		/// <summary>
		/// Starts empty; FeedbackPage replaces it with an array sized to the question count, where
		/// null slots are unanswered.
		/// </summary>
		Feedback[] _answers = new Feedback[0];
		public Feedback[] Answers{
			get { return _answers; }
			set { SetProperty(ref _answers, value, "Answers"); }
		}

		/// <summary>
		/// Each read builds a new Command.
		/// </summary>
		public Command SaveCommand
        {
            get
            {
				return new Command(async () =>
                {
					// Holds the array reference, so a reassignment of Answers during the awaits
					// leaves this loop on the original array.
					Feedback[] ans = Answers;
					foreach(Feedback f in ans)
					{
						if(f != null && !string.IsNullOrWhiteSpace(f.Answer))
						{
							Feedback ret = await RestClient.SaveFeedback(f);

							// A missing id counts as failure. Answers already sent are not undone
							// and Answers is kept, so a retry sends them all again.
							if(string.IsNullOrWhiteSpace(ret.Id))
							{
								IxrirexConstants.Toast(ToastType.ERROR, "There was an issue sending your feedback, please try again later", 2);
								return;
							}
						}
					}

					Answers = new Feedback[0];

					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
					IxrirexConstants.Toast(ToastType.SUCCESS, "Thank you for your feedback!", 2);
				});
			}
        }

		public Command CloseCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }
    }
}
