// Stand-in for Xamarin.Forms: Element (parent, logical children, BindingContext handed down), VisualElement (size, visibility, focus, triggers, behaviours) and View (options, margin, gesture recognizers). No layout engine: bounds are what the code or the host sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
	public class ElementEventArgs : EventArgs
	{
		public ElementEventArgs(Element element)
		{
			Element = element ?? throw new ArgumentNullException(nameof(element));
		}

		public Element Element { get; }
	}

	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(VisualElement visualElement, bool isFocused)
		{
			VisualElement = visualElement;
			IsFocused = isFocused;
		}

		public bool IsFocused { get; }
		public VisualElement VisualElement { get; }
	}

	public abstract class Element : BindableObject
	{
		public static readonly BindableProperty ClassIdProperty = BindableProperty.Create("ClassId", typeof(string), typeof(Element), null);

		Element _parent;

		public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }

		public Element Parent
		{
			get => _parent;
			set
			{
				if (_parent == value)
					return;
				OnPropertyChanging();
				_parent = value;
				if (value != null)
					SetInheritedBindingContext(this, value.BindingContext);
				else
					SetInheritedBindingContext(this, null);
				OnParentSet();
				OnPropertyChanged();
			}
		}

		public VisualElement ParentView
		{
			get
			{
				for (var e = Parent; e != null; e = e.Parent)
					if (e is VisualElement v)
						return v;
				return null;
			}
		}

		// The children this element owns (content, layout children, pages, built cells...): what the BindingContext is handed down to, and what the platform walks.
		internal virtual IEnumerable<Element> LogicalChildrenInternal => Enumerable.Empty<Element>();

		public event EventHandler<ElementEventArgs> ChildAdded;
		public event EventHandler<ElementEventArgs> ChildRemoved;
		public event EventHandler<ElementEventArgs> DescendantAdded;
		public event EventHandler<ElementEventArgs> DescendantRemoved;

		public IEnumerable<Element> Descendants()
		{
			var queue = new Queue<Element>(LogicalChildrenInternal.Where(c => c != null));
			while (queue.Count > 0)
			{
				var e = queue.Dequeue();
				yield return e;
				foreach (var c in e.LogicalChildrenInternal)
					if (c != null)
						queue.Enqueue(c);
			}
		}

		protected virtual void OnChildAdded(Element child)
		{
			child.Parent = this;
			ChildAdded?.Invoke(this, new ElementEventArgs(child));
			OnDescendantAdded(child);
			foreach (var d in child.Descendants())
				OnDescendantAdded(d);
		}

		protected virtual void OnChildRemoved(Element child)
		{
			child.Parent = null;
			ChildRemoved?.Invoke(this, new ElementEventArgs(child));
			OnDescendantRemoved(child);
			foreach (var d in child.Descendants())
				OnDescendantRemoved(d);
		}

		void OnDescendantAdded(Element child)
		{
			DescendantAdded?.Invoke(this, new ElementEventArgs(child));
			Parent?.OnDescendantAdded(child);
		}

		void OnDescendantRemoved(Element child)
		{
			DescendantRemoved?.Invoke(this, new ElementEventArgs(child));
			Parent?.OnDescendantRemoved(child);
		}

		protected virtual void OnParentSet() { }

		// For renderers: sets a property (read-only ones too) as the platform sees it change.
		public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value);

		protected override void OnBindingContextChanged()
		{
			foreach (var child in LogicalChildrenInternal.ToList())
				if (child != null)
					SetInheritedBindingContext(child, BindingContext);
			base.OnBindingContextChanged();
		}

		internal void AddChild(Element child)
		{
			if (child != null)
				OnChildAdded(child);
		}

		internal void RemoveChild(Element child)
		{
			if (child != null)
				OnChildRemoved(child);
		}

		// A list of children that adds and removes them as logical children of their owner.
		internal sealed class ChildList<T> : ObservableCollection<T> where T : Element
		{
			readonly Element _owner;

			public ChildList(Element owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, T item)
			{
				if (item == null)
					throw new ArgumentNullException(nameof(item));
				base.InsertItem(index, item);
				_owner.OnChildAdded(item);
			}

			protected override void RemoveItem(int index)
			{
				var item = this[index];
				base.RemoveItem(index);
				_owner.OnChildRemoved(item);
			}

			protected override void SetItem(int index, T item)
			{
				var old = this[index];
				base.SetItem(index, item);
				_owner.OnChildRemoved(old);
				_owner.OnChildAdded(item);
			}

			protected override void ClearItems()
			{
				var old = this.ToList();
				base.ClearItems();
				foreach (var item in old)
					_owner.OnChildRemoved(item);
			}
		}
	}

	public class VisualElement : Element
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d,
			coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create("MinimumWidthRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
		public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty RotationProperty = BindableProperty.Create("Rotation", typeof(double), typeof(VisualElement), 0d);

		static readonly BindablePropertyKey XPropertyKey = BindableProperty.CreateReadOnly("X", typeof(double), typeof(VisualElement), 0d);
		static readonly BindablePropertyKey YPropertyKey = BindableProperty.CreateReadOnly("Y", typeof(double), typeof(VisualElement), 0d);
		static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly("Width", typeof(double), typeof(VisualElement), -1d);
		static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly("Height", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty;
		public static readonly BindableProperty YProperty = YPropertyKey.BindableProperty;
		public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;
		public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;

		static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly("IsFocused", typeof(bool), typeof(VisualElement), false,
			propertyChanged: (b, o, n) => ((VisualElement)b).OnIsFocusedChanged((bool)n));
		public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

		// The triggers live in a read-only property (bound OneWayToSource by default, which hands the element's list to a view model); a list set by a binding is attached too.
		static readonly BindablePropertyKey TriggersPropertyKey = BindableProperty.CreateReadOnly("Triggers", typeof(IList<TriggerBase>), typeof(VisualElement), null,
			propertyChanged: (b, o, n) => ((VisualElement)b).OnTriggersChanged((IList<TriggerBase>)o, (IList<TriggerBase>)n),
			defaultValueCreator: b => ((VisualElement)b).NewTriggerList());
		public static readonly BindableProperty TriggersProperty = TriggersPropertyKey.BindableProperty;

		static readonly BindablePropertyKey BehaviorsPropertyKey = BindableProperty.CreateReadOnly("Behaviors", typeof(IList<Behavior>), typeof(VisualElement), null,
			defaultValueCreator: b => ((VisualElement)b).NewBehaviorList());
		public static readonly BindableProperty BehaviorsProperty = BehaviorsPropertyKey.BindableProperty;

		INavigation _navigation;

		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
		public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
		public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
		public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
		public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
		public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
		public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
		public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
		public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
		public double X => (double)GetValue(XProperty);
		public double Y => (double)GetValue(YProperty);
		public double Width => (double)GetValue(WidthProperty);
		public double Height => (double)GetValue(HeightProperty);
		public bool IsFocused => (bool)GetValue(IsFocusedProperty);
		public IList<TriggerBase> Triggers => (IList<TriggerBase>)GetValue(TriggersProperty);
		public IList<Behavior> Behaviors => (IList<Behavior>)GetValue(BehaviorsProperty);

		public Rectangle Bounds
		{
			get => new Rectangle(X, Y, Width, Height);
			private set
			{
				if (value == Bounds)
					return;
				bool sizeChanged = value.Width != Width || value.Height != Height;
				SetValue(XPropertyKey, value.X);
				SetValue(YPropertyKey, value.Y);
				SetValue(WidthPropertyKey, value.Width);
				SetValue(HeightPropertyKey, value.Height);
				if (sizeChanged)
				{
					OnSizeAllocated(value.Width, value.Height);
					SizeChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		// Pages and views use their nearest NavigationPage for the stack and the application for modal pages.
		public INavigation Navigation => _navigation ?? (_navigation = new ElementNavigation(this));

		public event EventHandler<FocusEventArgs> Focused;
		public event EventHandler<FocusEventArgs> Unfocused;
		public event EventHandler SizeChanged;
		public event EventHandler MeasureInvalidated;

		// No layout engine: the code or the host places the element, which raises SizeChanged when the size changes.
		public void Layout(Rectangle bounds) => Bounds = bounds;

		/// <summary>
		/// In this stub no platform is asked: an element that is enabled and visible sets IsFocused
		/// itself, which raises Focused through OnIsFocusedChanged. In Xamarin.Forms, Focus raises
		/// FocusChangeRequested for the renderer, returns the renderer's result, and returns false
		/// when no handler is attached.
		/// </summary>
		public bool Focus()
		{
			if (IsFocused)
				return true;
			if (!IsEnabled || !IsVisible)
				return false;
			SetValue(IsFocusedPropertyKey, true);
			return true;
		}

		/// <summary>
		/// This stub clears IsFocused directly, which raises Unfocused. Xamarin.Forms instead
		/// raises FocusChangeRequested and leaves the change to the renderer.
		/// </summary>
		public void Unfocus()
		{
			if (IsFocused)
				SetValue(IsFocusedPropertyKey, false);
		}

		protected virtual void OnSizeAllocated(double width, double height) { }

		protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

		void OnIsFocusedChanged(bool isFocused)
		{
			var args = new FocusEventArgs(this, isFocused);
			if (isFocused)
				Focused?.Invoke(this, args);
			else
				Unfocused?.Invoke(this, args);
		}

		IList<TriggerBase> NewTriggerList()
		{
			var list = new ObservableCollection<TriggerBase>();
			list.CollectionChanged += OnTriggerListChanged;
			return list;
		}

		void OnTriggersChanged(IList<TriggerBase> old, IList<TriggerBase> list)
		{
			if (old != null)
			{
				if (old is INotifyCollectionChanged o)
					o.CollectionChanged -= OnTriggerListChanged;
				foreach (var t in old)
					t.DetachFrom(this);
			}
			if (list != null)
			{
				foreach (var t in list)
					t.AttachTo(this);
				if (list is INotifyCollectionChanged n)
					n.CollectionChanged += OnTriggerListChanged;
			}
		}

		void OnTriggerListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (TriggerBase t in e.OldItems ?? new TriggerBase[0])
				t.DetachFrom(this);
			foreach (TriggerBase t in e.NewItems ?? new TriggerBase[0])
				t.AttachTo(this);
		}

		IList<Behavior> NewBehaviorList()
		{
			var list = new ObservableCollection<Behavior>();
			list.CollectionChanged += (s, e) =>
			{
				foreach (Behavior b in e.OldItems ?? new Behavior[0])
					b.DetachFrom(this);
				foreach (Behavior b in e.NewItems ?? new Behavior[0])
					b.AttachTo(this);
			};
			return list;
		}
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

		readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

		public View()
		{
			_gestureRecognizers.CollectionChanged += (s, e) =>
			{
				foreach (var g in (e.OldItems ?? new object[0]).OfType<Element>())
					g.Parent = null;
				foreach (var g in (e.NewItems ?? new object[0]).OfType<Element>())
					g.Parent = this;
			};
		}

		public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
		public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
		public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

		protected override void OnBindingContextChanged()
		{
			foreach (var g in _gestureRecognizers.OfType<Element>())
				SetInheritedBindingContext(g, BindingContext);
			base.OnBindingContextChanged();
		}
	}
}
