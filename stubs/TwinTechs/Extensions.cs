// Stand-in for TwinTechs: the view extensions (TwinTechs.Extensions).
using Xamarin.Forms;

namespace TwinTechs.Extensions
{
	public static class ViewExtensions
	{
		/// <summary>The nearest Page above the element, or null.</summary>
		public static Page GetParentPage(this Element element)
		{
			return element.GetParent<Page>();
		}

		/// <summary>The nearest MasterDetailPage above the element, or null.</summary>
		public static MasterDetailPage GetMasterDetailParentPage(this Element element)
		{
			return element.GetParent<MasterDetailPage>();
		}

		/// <summary>The nearest NavigationPage above the element, or null.</summary>
		public static NavigationPage GetNavigationParentPage(this Element element)
		{
			return element.GetParent<NavigationPage>();
		}

		static T GetParent<T>(this Element element) where T : Element
		{
			for (var parent = element.Parent; parent != null; parent = parent.Parent)
			{
				var found = parent as T;
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
