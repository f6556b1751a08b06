// Stand-in for Rg.Plugins.Popup: PopupPage is a ContentPage shown above the app's pages; PopupNavigation keeps the popups on a
// stack (PopupNavigation.PopupStack, newest last) that the host or a test reads, each popup appearing when pushed and
// disappearing when popped. Animations are plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
	public enum MoveAnimationOptions
	{
		Center,
		Right,
		Bottom
	}
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
	public interface IPopupAnimation
	{
	}
}

namespace Rg.Plugins.Popup.Animations
{
	public class MoveAnimation : IPopupAnimation
	{
		public MoveAnimationOptions PositionIn { get; set; }
		public MoveAnimationOptions PositionOut { get; set; }
		public uint DurationIn { get; set; } = 300;
		public uint DurationOut { get; set; } = 300;
		public Easing EasingIn { get; set; }
		public Easing EasingOut { get; set; }
	}
}

namespace Rg.Plugins.Popup.Events
{
	public class PopupNavigationEventArgs : EventArgs
	{
		public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
		{
			Page = page;
			IsAnimated = isAnimated;
		}

		public PopupPage Page { get; }
		public bool IsAnimated { get; }
	}
}

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create("CloseWhenBackgroundIsClicked", typeof(bool), typeof(PopupPage), true);
		public static readonly BindableProperty AnimationProperty = BindableProperty.Create("Animation", typeof(IPopupAnimation), typeof(PopupPage), null);

		public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
		public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
	}
}

namespace Rg.Plugins.Popup.Services
{
	public static class PopupNavigation
	{
		static readonly List<PopupPage> stack = new List<PopupPage>();

		/// <summary>The popups shown, oldest first.</summary>
		public static IReadOnlyList<PopupPage> PopupStack
		{
			get
			{
				lock (stack)
					return stack.ToList();
			}
		}

		public static event EventHandler<PopupNavigationEventArgs> Pushed;
		public static event EventHandler<PopupNavigationEventArgs> Popped;

		/// <summary>
		/// Pushing only adds the page to the stack and sends it Appearing, and the returned task is
		/// already complete; animate only reaches the Pushed arguments, so nothing is animated or
		/// drawn over the app as Rg.Plugins.Popup does.
		/// </summary>
		public static Task PushAsync(PopupPage page, bool animate = true)
		{
			lock (stack)
			{
				if (stack.Contains(page))
					throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
				stack.Add(page);
			}
			page.SendAppearing();
			Pushed?.Invoke(null, new PopupNavigationEventArgs(page, animate));
			return Task.CompletedTask;
		}

		public static Task PopAsync(bool animate = true)
		{
			var page = PopupStack.LastOrDefault();
			if (page == null)
				throw new IndexOutOfRangeException("No Page in PopupStack");
			return RemovePageAsync(page, animate);
		}

		public static async Task PopAllAsync(bool animate = true)
		{
			if (PopupStack.Count == 0)
				throw new IndexOutOfRangeException("No Page in PopupStack");
			foreach (var page in PopupStack.Reverse())
				await RemovePageAsync(page, animate);
		}

		/// <summary>
		/// Removing only takes the page off the stack and sends it Disappearing; no animation runs
		/// and nothing is hidden on screen, unlike Rg.Plugins.Popup.
		/// </summary>
		public static Task RemovePageAsync(PopupPage page, bool animate = true)
		{
			lock (stack)
			{
				if (!stack.Remove(page))
					throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
			}
			page.SendDisappearing();
			Popped?.Invoke(null, new PopupNavigationEventArgs(page, animate));
			return Task.CompletedTask;
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtension
	{
		public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);

		public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.PopAsync(animate);
	}
}
