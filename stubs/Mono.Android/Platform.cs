// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsApplicationActivity.LoadApplication and the platform that creates renderers.
// Whenever the shown page changes (Xamarin.Forms.Internals.FormsHost.ShownPageChanged) the platform walks that page's element tree (and the
// pages holding it) and creates, once per element, the renderer registered with [assembly: ExportRenderer] for the most derived registered type
// of the element; elements added later to a walked page get theirs as they are added. Elements with no registered renderer get none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms
{
	public enum AndroidTitleBarVisibility
	{
		Default,
		Never
	}

	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		/// <summary>The activity given to Init.</summary>
		public static Context Context { get; private set; }

		public static AndroidTitleBarVisibility TitleBarVisibility { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			FormsHost.RuntimePlatform = Device.Android;
			IsInitialized = true;
		}

		public static void SetTitleBarVisibility(AndroidTitleBarVisibility visibility) => TitleBarVisibility = visibility;
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		/// <summary>Starts the app: it becomes Application.Current, its page is shown (its renderers made), OnStart runs, then the page appears.</summary>
		protected void LoadApplication(Application application)
		{
			if (!Forms.IsInitialized)
				throw new InvalidOperationException("You MUST call Xamarin.Forms.Forms.Init(); prior to using it.");
			Application.Current = application ?? throw new ArgumentNullException(nameof(application));
			Platform.Load(application);
			application.SendStart();
			application.MainPage?.SendAppearing();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer : IDisposable
	{
		void SetElement(VisualElement element);
	}

	public static class Platform
	{
		static readonly object sync = FormsHost.UiLock; // renderers are made on the UI thread
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		static readonly ConditionalWeakTable<Element, object> watched = new ConditionalWeakTable<Element, object>();
		static readonly Dictionary<Type, Type> handlers = new Dictionary<Type, Type>();
		static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
		static Application application;

		public static IVisualElementRenderer GetRenderer(VisualElement element)
		{
			lock (sync)
				return renderers.TryGetValue(element, out var renderer) ? renderer : null;
		}

		public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
		{
			lock (sync)
			{
				if (renderer == null)
					renderers.Remove(element);
				else
					renderers.AddOrUpdate(element, renderer);
			}
		}

		/// <summary>A new renderer for the element: the one registered for its most derived registered type, given the element; null if none is registered.</summary>
		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			Type handler;
			lock (sync)
			{
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
					if (scanned.Add(assembly))
						foreach (var export in ExportsOf(assembly))
						{
							// [assembly: ExportRenderer(typeof(element), typeof(renderer))]: whichever of the two is the renderer.
							if (typeof(IVisualElementRenderer).IsAssignableFrom(export.TargetType) && export.HandlerType != null)
								handlers[export.HandlerType] = export.TargetType;
							else if (typeof(IVisualElementRenderer).IsAssignableFrom(export.HandlerType) && export.TargetType != null)
								handlers[export.TargetType] = export.HandlerType;
						}
				var type = element.GetType();
				while (type != null && !handlers.ContainsKey(type))
					type = type.BaseType;
				if (type == null)
					return null;
				handler = handlers[type];
			}
			var renderer = (IVisualElementRenderer)(handler.GetConstructor(Type.EmptyTypes) != null
				? Activator.CreateInstance(handler)
				: Activator.CreateInstance(handler, context));
			renderer.SetElement(element);
			return renderer;
		}

		static IEnumerable<ExportRendererAttribute> ExportsOf(Assembly assembly)
		{
			try
			{
				return assembly.GetCustomAttributes<ExportRendererAttribute>().ToList();
			}
			catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is BadImageFormatException)
			{
				return Enumerable.Empty<ExportRendererAttribute>();
			}
		}

		internal static void Load(Application app)
		{
			lock (sync)
			{
				if (application == null)
					FormsHost.ShownPageChanged += OnShownPageChanged;
				application = app;
			}
			OnShownPageChanged(FormsHost.ShownPage);
		}

		static void OnShownPageChanged(Page page)
		{
			if (page == null || Application.Current != application)
				return;
			// The pages holding the shown one are on screen too (a master-detail shows its master as well).
			for (var holder = page.Parent; holder is Page container; holder = holder.Parent)
			{
				Render(container, false);
				if (container is MasterDetailPage masterDetail && masterDetail.Master != null)
					Render(masterDetail.Master, true);
			}
			Render(page, true);
		}

		/// <summary>Creates the renderers of the element (and, with tree, of its descendants, now and as they are added).</summary>
		internal static void Render(Element root, bool tree)
		{
			lock (sync)
			{
				var elements = new List<Element> { root };
				if (tree)
				{
					if (!watched.TryGetValue(root, out _))
					{
						watched.Add(root, null);
						// Raised for an added element and for each of its descendants.
						root.DescendantAdded += (sender, e) => Render(e.Element, false);
					}
					elements.AddRange(root.Descendants());
				}
				foreach (var visual in elements.OfType<VisualElement>())
				{
					if (GetRenderer(visual) != null)
						continue;
					var renderer = CreateRendererWithContext(visual, Forms.Context);
					if (renderer != null)
						SetRenderer(visual, renderer);
				}
			}
		}
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self)
			=> new AColor((int)Math.Round(Math.Max(0, self.R) * 255), (int)Math.Round(Math.Max(0, self.G) * 255), (int)Math.Round(Math.Max(0, self.B) * 255), (int)Math.Round(Math.Max(0, self.A) * 255));
	}
}
