/*
 * Empty view model for the add-to-playlist inner popup, holding no state.
 */
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
   public class AddToPlaylistInnerPopUpViewModel : ViewModel
    {
        public AddToPlaylistInnerPopUpViewModel()
        {
            
        }
    }
}
