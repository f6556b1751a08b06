/*
 * Observable list of search results with a read-only section title used for grouping.
 */
using System.Collections.ObjectModel;

namespace IXRIREX
{
	/// <summary>
	/// Search MoreResult group.
	/// </summary>
	public class SearchGroup : ObservableCollection<object>
	{
		public string Section { get; private set; }

		public SearchGroup(string section) => Section = section;
	}
}
