/*
 * View model that shows its title bar unless a SettingsPage sits anywhere on the app's navigation
 * stack, checked again on every appearance.
 */
using System.Linq;

namespace IXRIREX
{
    public class PrivacyPageViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        protected bool _IsTitleBarVisible = true;
        public bool IsTitleBarVisible
        {
            get { return _IsTitleBarVisible; }
            set { SetProperty(ref _IsTitleBarVisible, value); }
        }

        public override void OnViewAppearing()
        {
            base.OnViewAppearing();
            // Reset first so that a hidden state from an earlier appearance does not stick once
            // SettingsPage has left the stack.
            IsTitleBarVisible = true;

            if (IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.FirstOrDefault(P => (P.GetType() == typeof(SettingsPage))) != null)
            {
                IsTitleBarVisible = false;
            }
        }
    }
}
