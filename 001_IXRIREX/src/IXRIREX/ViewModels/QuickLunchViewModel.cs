/*
 * An empty view model that adds no state or behaviour to the base ViewModel.
 */
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs.Controls;
using Acr.UserDialogs;
using XLabs.Ioc;
using XLabs.Forms.Services;

namespace IXRIREX
{
    public class QuickLunchViewModel : ViewModel
    {

        public QuickLunchViewModel()
        {
        }
    }
}
