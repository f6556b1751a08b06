/*
 * Picks the cell template for a search result by its runtime type. Channels, tags, users and media
 * each get their own cell. The four templates are created once and shared by every row.
 */
using Xamarin.Forms;

namespace IXRIREX
{
	public class SearchResultFastCellTemplate : DataTemplateSelector
	{
        private readonly DataTemplate channelDataTemplate;
        private readonly DataTemplate tagDataTemplate;
        private readonly DataTemplate userDataTemplate;
        private readonly DataTemplate trackDataTemplate;

        public SearchResultFastCellTemplate()
		{
            channelDataTemplate = new DataTemplate(typeof(ChannelListViewCell));
            tagDataTemplate = new DataTemplate(typeof(TagFastViewCell));
            userDataTemplate = new DataTemplate(typeof(UsersFastViewCell));
			trackDataTemplate = new DataTemplate(typeof(TracksFastViewCell));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
            if (item is null)
                return null;

			// The checks run in this order and the first matching type wins; null and any other
			// type get no template.
			if (item as Channel != null)
				return channelDataTemplate;
			else if (item as Tag != null)
				return tagDataTemplate;
			else if (item as User != null)
				return userDataTemplate;
			else if (item as Media != null)
                return trackDataTemplate;

			return null;
		}
    }
}
