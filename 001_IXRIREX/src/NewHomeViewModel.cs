/*
 * View model with no state of its own; its disappearing hook only calls the XLabs base ViewModel.
 */
using XLabs.Forms.Mvvm;



namespace IXRIREX
{
    public class NewHomeViewModel : ViewModel
    {
        public NewHomeViewModel()
        {



        }

      



        public override void OnViewDisappearing()
        {
            base.OnViewDisappearing();
        }

    }
}
