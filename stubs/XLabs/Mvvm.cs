// Stand-in for XLabs: MVVM for Forms (XLabs.Forms.Mvvm: ViewModel, ViewFactory, BaseView) and the navigation service (XLabs.Forms.Services).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;
using XLabs.Data;
using XLabs.Ioc;
using XLabs.Platform.Services;

namespace XLabs.Forms.Mvvm
{
	public interface IViewModel
	{
		INavigation Navigation { get; set; }

		void OnViewAppearing();

		void OnViewDisappearing();
	}

	public class ViewModel : ObservableObject, IViewModel
	{
		INavigation navigation;
		bool isBusy;

		/// <summary>The navigation of the page the view model is bound to (set by ViewFactory).</summary>
		public INavigation Navigation
		{
			get { return navigation; }
			set { SetProperty(ref navigation, value); }
		}

		public bool IsBusy
		{
			get { return isBusy; }
			set { SetProperty(ref isBusy, value); }
		}

		/// <summary>Runs when the page bound to this view model appears.</summary>
		public virtual void OnViewAppearing()
		{
		}

		/// <summary>Runs when the page bound to this view model disappears.</summary>
		public virtual void OnViewDisappearing()
		{
		}
	}

	public class BaseView : ContentPage
	{
	}

	/// <summary>Makes pages for view models: the registered page type, its view model (from the Resolver if registered there, else its constructor), the page's BindingContext, and an optional cache.</summary>
	public static class ViewFactory
	{
		static readonly Dictionary<Type, Type> PageTypes = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, Tuple<object, object>> PageCache = new Dictionary<Type, Tuple<object, object>>();

		public static bool EnableCache { get; set; }

		public static void Register<TView, TViewModel>() where TView : class where TViewModel : class
		{
			lock (PageTypes)
				PageTypes[typeof(TViewModel)] = typeof(TView);
		}

		public static void ClearCache()
		{
			lock (PageCache)
				PageCache.Clear();
		}

		/// <summary>Creates (or takes from the cache) the page registered for TViewModel; args go to the page's constructor.</summary>
		public static object CreatePage<TViewModel, TPage>(Action<TViewModel, TPage> initialiser = null, params object[] args) where TViewModel : class where TPage : class
		{
			return Create(typeof(TViewModel), initialiser == null ? null : new Action<object, object>((vm, page) => initialiser((TViewModel)vm, page as TPage)), args);
		}

		public static object CreatePage(Type viewModelType)
		{
			return Create(viewModelType, null, null);
		}

		static object Create(Type viewModelType, Action<object, object> initialiser, object[] args)
		{
			Type pageType;
			lock (PageTypes)
				if (!PageTypes.TryGetValue(viewModelType, out pageType))
					throw new InvalidOperationException("No page is registered for " + viewModelType.Name + ".");

			Tuple<object, object> cached = null;
			if (EnableCache)
				lock (PageCache)
					PageCache.TryGetValue(viewModelType, out cached);

			object page, viewModel;
			if (cached != null)
			{
				viewModel = cached.Item1;
				page = cached.Item2;
			}
			else
			{
				page = Construct(pageType, args == null || args.Length == 0 ? null : args);
				viewModel = (Resolver.IsSet ? Resolver.Resolve(viewModelType) : null) ?? Construct(viewModelType, null);
				var pageReference = page as Page;
				var model = viewModel as IViewModel;
				if (pageReference != null && model != null)
				{
					model.Navigation = pageReference.Navigation;
					pageReference.Appearing += (sender, e) => model.OnViewAppearing();
					pageReference.Disappearing += (sender, e) => model.OnViewDisappearing();
				}
				if (EnableCache)
					lock (PageCache)
						PageCache[viewModelType] = Tuple.Create(viewModel, page);
			}

			initialiser?.Invoke(viewModel, page);
			var bindable = page as BindableObject;
			if (bindable != null)
				bindable.BindingContext = viewModel;
			return page;
		}

		static object Construct(Type type, object[] args)
		{
			try
			{
				return Activator.CreateInstance(type, args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}

namespace XLabs.Forms.Services
{
	/// <summary>The navigation service the app registers, on a Forms INavigation.</summary>
	public class NavigationService : INavigationService
	{
		readonly INavigation navigation;

		public NavigationService(INavigation navigation)
		{
			this.navigation = navigation;
		}
	}
}
