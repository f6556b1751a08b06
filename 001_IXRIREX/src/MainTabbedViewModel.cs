/*
 * Supplies a bindable page title that starts as "IXRIREX" and notifies bindings when it is
 * replaced.
 */
using Splat;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class MainTabbedViewModel : ViewModel
    {
        private string _pageTitle = "IXRIREX";
        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty<string>(ref _pageTitle, value, "PageTitle"); }
        }

        public MainTabbedViewModel() { }

    }
}
