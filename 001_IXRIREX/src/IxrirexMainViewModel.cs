/*
 * Declares a view model that adds nothing to the base ViewModel beyond a parameterless
 * constructor.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;


using Splat;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using System.Net.Http.Headers;
using Plugin.Share;

namespace IXRIREX
{  
    public class IxrirexMainViewModel : ViewModel
    {
        //! MARK: Constructor
        public IxrirexMainViewModel() { }

    }
}
