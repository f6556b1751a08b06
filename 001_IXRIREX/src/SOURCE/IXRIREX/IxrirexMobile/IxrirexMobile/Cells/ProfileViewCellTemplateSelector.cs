using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// The rows of a profile's media list: a ProfileViewCell for each media.
    /// </summary>
    public class ProfileViewCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate mediaDataTemplate = new DataTemplate(typeof(ProfileViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is Media ? mediaDataTemplate : null;
        }
    }
}
