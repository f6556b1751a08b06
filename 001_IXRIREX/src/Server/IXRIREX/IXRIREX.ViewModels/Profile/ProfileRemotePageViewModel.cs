/*
 * Stateless view model for the remote profile page that OnMessage pushes.
 */
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class ProfileRemotePageViewModel : ViewModel
    {

        public ProfileRemotePageViewModel()
        {
            
        }
    }
}
