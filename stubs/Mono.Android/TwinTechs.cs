// Stand-in for TwinTechs' Android parts: the gesture touch dispatcher and native recognizer factory (there is no hit testing here, so touches
// reach no recognizer; the host or a test fires recognizers with SendAction), and the PageViewContainer renderer, which shows the container's
// page as Android does: the page's renderers are made, and it appears and disappears with the page holding the container.
using System.ComponentModel;
using Android.App;
using Android.Views;
using TwinTechs.Controls;
using TwinTechs.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PageViewContainer), typeof(PageViewContainerRenderer))]

namespace TwinTechs.Gestures
{
	public class GestureTouchDispatcher
	{
		public GestureTouchDispatcher(Activity activity)
		{
		}

		public bool DispatchTouchEvent(MotionEvent ev) => false;
	}

	public class NativeGestureRecognizerFactory : INativeGestureRecognizerFactory
	{
	}
}

namespace TwinTechs.Droid.Controls
{
	public class PageViewContainerRenderer : ViewRenderer<PageViewContainer, Android.Views.View>
	{
		Page holder;
		Page shown;

		protected override void OnElementChanged(ElementChangedEventArgs<PageViewContainer> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			for (var parent = e.NewElement.Parent; parent != null && holder == null; parent = parent.Parent)
				holder = parent as Page;
			if (holder != null)
			{
				holder.Appearing += (sender, args) => Element?.Content?.SendAppearing();
				holder.Disappearing += (sender, args) => Element?.Content?.SendDisappearing();
			}
			Show(null, e.NewElement.Content);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == PageViewContainer.ContentProperty.PropertyName)
				Show(shown, Element.Content);
		}

		void Show(Page old, Page page)
		{
			shown = page;
			if (old != page)
				old?.SendDisappearing();
			if (page == null)
				return;
			Platform.Render(page, true);
			if (holder != null && holder.HasAppeared)
				page.SendAppearing();
		}
	}
}
