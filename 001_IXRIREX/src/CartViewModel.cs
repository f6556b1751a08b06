/*
 * Supplies a bindable page title that starts as "CART" and raises a change notification whenever a
 * new title is assigned.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using Splat;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class CartViewModel : ViewModel
    {
        private string _pageTitle = "CART";
        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty<string>(ref _pageTitle, value, "PageTitle"); }
        }

    }
}
