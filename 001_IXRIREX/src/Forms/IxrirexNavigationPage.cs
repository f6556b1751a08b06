/*
 * A navigation page that adds nothing to NavigationPage beyond its own type.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class IxrirexNavigationPage : NavigationPage
    {
        public IxrirexNavigationPage()
        {
        }
    }
}
