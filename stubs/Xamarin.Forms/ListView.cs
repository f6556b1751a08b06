// Stand-in for Xamarin.Forms: templates, cells (ViewCell, TextCell, context MenuItems) and ListView, which builds a cell for each item of ItemsSource (grouped or not) and follows the collection's changes. The host taps a row with NotifyRowTapped; the platform raises ItemAppearing for a row that comes into view (SendCellAppearing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class DataTemplate
	{
		readonly Func<object> _loadTemplate;
		readonly Dictionary<BindableProperty, BindingBase> _bindings = new Dictionary<BindableProperty, BindingBase>();

		protected DataTemplate() { }

		public DataTemplate(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			_loadTemplate = () => Activator.CreateInstance(type);
		}

		public DataTemplate(Func<object> loadTemplate)
		{
			_loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
		}

		public void SetBinding(BindableProperty property, BindingBase binding) => _bindings[property] = binding;

		public object CreateContent()
		{
			if (_loadTemplate == null)
				throw new InvalidOperationException("A DataTemplateSelector cannot create content itself: call SelectTemplate first.");
			object content = _loadTemplate();
			if (content is BindableObject bindable)
			{
				foreach (var b in _bindings)
					bindable.SetBinding(b.Key, b.Value);
			}
			return content;
		}
	}

	public static class DataTemplateExtensions
	{
		public static void SetBinding(this DataTemplate self, BindableProperty targetProperty, string path) => self.SetBinding(targetProperty, new Binding(path));
	}

	public abstract class DataTemplateSelector : DataTemplate
	{
		public DataTemplate SelectTemplate(object item, BindableObject container)
		{
			var template = OnSelectTemplate(item, container);
			if (template is DataTemplateSelector)
				throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
			return template;
		}

		protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public ItemTappedEventArgs(object group, object item)
		{
			Group = group;
			Item = item;
		}

		public object Group { get; }
		public object Item { get; }
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs(object selectedItem)
		{
			SelectedItem = selectedItem;
		}

		public object SelectedItem { get; }
	}

	public sealed class ItemVisibilityEventArgs : EventArgs
	{
		public ItemVisibilityEventArgs(object item)
		{
			Item = item;
		}

		public object Item { get; }
	}

	public class MenuItem : Element
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MenuItem), null);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(MenuItem), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(MenuItem), null);
		public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create("IsDestructive", typeof(bool), typeof(MenuItem), false);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }

		public event EventHandler Clicked;

		// Host entry point: the user chose this menu item.
		public void Activate()
		{
			var cmd = Command;
			if (cmd != null && cmd.CanExecute(CommandParameter))
				cmd.Execute(CommandParameter);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	public abstract class Cell : Element
	{
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(Cell), true);

		ChildList<MenuItem> _contextActions;

		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double Height { get; set; } = -1;
		public IList<MenuItem> ContextActions => _contextActions ?? (_contextActions = new ChildList<MenuItem>(this));

		internal override IEnumerable<Element> LogicalChildrenInternal => (IEnumerable<Element>)_contextActions ?? Enumerable.Empty<Element>();

		public event EventHandler Appearing;
		public event EventHandler Disappearing;
		public event EventHandler Tapped;

		/// <summary>
		/// Nothing in this stub calls OnAppearing or OnDisappearing. A cell's own Appearing and
		/// Disappearing events therefore never fire, even when SendCellAppearing raises
		/// ListView.ItemAppearing. In Xamarin.Forms the platform raises both events on the cell as
		/// its row is shown or hidden.
		/// </summary>
		protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
		protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
		protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);

		internal void SendTapped() => OnTapped();

	}

	public class ViewCell : Cell
	{
		View _view;

		public View View
		{
			get => _view;
			set
			{
				if (_view == value)
					return;
				OnPropertyChanging();
				if (_view != null)
					OnChildRemoved(_view);
				_view = value;
				if (_view != null)
					OnChildAdded(_view);
				OnPropertyChanged();
			}
		}

		internal override IEnumerable<Element> LogicalChildrenInternal => _view == null ? base.LogicalChildrenInternal : new Element[] { _view }.Concat(base.LogicalChildrenInternal);
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextCell), null);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TextCell), Color.Default);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	}

	public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
			propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged());
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
			propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged());

		internal ItemsView() { }

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

		internal abstract void OnItemsChanged();
	}

	public class ListView : ItemsView<Cell>
	{
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
			propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
		public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1);
		public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create("SeparatorVisibility", typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
		public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create("SeparatorColor", typeof(Color), typeof(ListView), Color.Default);
		public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create("IsPullToRefreshEnabled", typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(ListView), null);
		public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create("IsGroupingEnabled", typeof(bool), typeof(ListView), false,
			propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
		public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create("GroupHeaderTemplate", typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).Rebuild());

		sealed class Group
		{
			public object Item;
			public Cell Header;
			public List<Cell> Cells = new List<Cell>();
		}

		readonly List<Cell> _cells = new List<Cell>();
		readonly List<Group> _groups = new List<Group>();
		readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();

		public ListView() { }

		/// <summary>
		/// The caching strategy is dropped, and every item always gets a cell of its own with no
		/// recycling. Xamarin.Forms keeps the strategy as CachingStrategy, and under RecycleElement
		/// it reuses cells by rebinding them to new items.
		/// </summary>
		public ListView(ListViewCachingStrategy cachingStrategy) { }

		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
		public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
		public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
		public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
		public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
		public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
		public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
		public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
		public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }

		// The cells built for the items, in order (across all groups when grouped; group header cells are in Descendants()).
		public IReadOnlyList<Cell> TemplatedItems
		{
			// This returns a copy taken under the lock. Cells added or removed later do not show
			// in a list already read, unlike the live TemplatedItems list of Xamarin.Forms.
			get
			{
				lock (Internals.FormsHost.UiLock)
					return IsGroupingEnabled ? _groups.SelectMany(g => g.Cells).ToList() : _cells.ToList();
			}
		}

		internal override IEnumerable<Element> LogicalChildrenInternal
		{
			get
			{
				lock (Internals.FormsHost.UiLock)
					return IsGroupingEnabled ? _groups.SelectMany(g => (g.Header == null ? Enumerable.Empty<Cell>() : new[] { g.Header }).Concat(g.Cells)).ToList() : _cells.ToList();
			}
		}

		public event EventHandler<ItemTappedEventArgs> ItemTapped;
		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
		/// <summary>
		/// Nothing in this stub raises ItemDisappearing.
		/// </summary>
		public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

		// No scrolling without a screen: the request is accepted and does nothing.
		public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

		// Host entry points: the user tapped row `index` of TemplatedItems, or row `inGroupIndex` of group `groupIndex`.
		public void NotifyRowTapped(int index, Cell cell = null)
		{
			// The flat index counts item rows only, and group headers are skipped. For example,
			// with groups of 2 and 3 cells, index 3 subtracts 2 and lands on group 1, row 1. In
			// Xamarin.Forms the global index also counts a header row for each group.
			if (IsGroupingEnabled)
			{
				int g = 0;
				while (g < _groups.Count && index >= _groups[g].Cells.Count)
					index -= _groups[g++].Cells.Count;
				NotifyRowTapped(g, index, cell);
				return;
			}
			Tap(null, cell ?? _cells[index]);
		}

		public void NotifyRowTapped(int groupIndex, int inGroupIndex, Cell cell = null)
		{
			if (!IsGroupingEnabled)
			{
				NotifyRowTapped(inGroupIndex, cell);
				return;
			}
			var group = _groups[groupIndex];
			Tap(group.Item, cell ?? group.Cells[inGroupIndex]);
		}

		void Tap(object group, Cell cell)
		{
			object item = cell.BindingContext;
			SetValueCore(SelectedItemProperty, item);
			cell.SendTapped();
			ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
		}

		// Platform entry point: the platform's adapter built the view of this cell's row, which came into view.
		public void SendCellAppearing(Cell cell) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext));

		internal override void OnItemsChanged() => Rebuild();

		// The cells change one change at a time: with no UI thread here, the app's loads may change a list from two threads at once.
		void Rebuild()
		{
			lock (Internals.FormsHost.UiLock)
				RebuildCells();
		}

		void RebuildCells()
		{
			foreach (var o in _observed)
				o.CollectionChanged -= OnCollectionChanged;
			_observed.Clear();
			foreach (var cell in _cells.Concat(_groups.SelectMany(g => g.Cells.Concat(new[] { g.Header }))).Where(c => c != null).ToList())
				RemoveChild(cell);
			_cells.Clear();
			_groups.Clear();
			var source = ItemsSource;
			if (source == null)
				return;
			Observe(source);
			if (!IsGroupingEnabled)
			{
				foreach (object item in source.Cast<object>().ToList())
					_cells.Add(AddCell(item, ItemTemplate));
				return;
			}
			foreach (object groupItem in source.Cast<object>().ToList())
			{
				var group = new Group { Item = groupItem };
				if (GroupHeaderTemplate != null)
					group.Header = AddCell(groupItem, GroupHeaderTemplate);
				if (groupItem is IEnumerable items)
				{
					Observe(items);
					foreach (object item in items.Cast<object>().ToList())
						group.Cells.Add(AddCell(item, ItemTemplate));
				}
				_groups.Add(group);
			}
		}

		void Observe(IEnumerable source)
		{
			if (source is INotifyCollectionChanged ncc)
			{
				ncc.CollectionChanged += OnCollectionChanged;
				_observed.Add(ncc);
			}
		}

		Cell AddCell(object item, DataTemplate template)
		{
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, this);
			Cell cell = template == null ? new TextCell { Text = item?.ToString() } : (Cell)template.CreateContent();
			cell.BindingContext = item;
			AddChild(cell);
			return cell;
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock (Internals.FormsHost.UiLock)
				ChangeCells(sender, e);
		}

		void ChangeCells(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change while grouped, or any change from a group's own collection, rebuilds
			// every cell, so all old cell objects are replaced by new ones. Xamarin.Forms updates
			// only the affected cells, both with and without groups.
			if (IsGroupingEnabled || !ReferenceEquals(sender, ItemsSource))
			{
				Rebuild();
				return;
			}
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= _cells.Count:
					for (int i = 0; i < e.NewItems.Count; i++)
						_cells.Insert(e.NewStartingIndex + i, AddCell(e.NewItems[i], ItemTemplate));
					break;
				case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _cells.Count:
					RemoveCells(e.OldStartingIndex, e.OldItems.Count);
					break;
				case NotifyCollectionChangedAction.Replace when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _cells.Count:
					RemoveCells(e.OldStartingIndex, e.OldItems.Count);
					for (int i = 0; i < e.NewItems.Count; i++)
						_cells.Insert(e.NewStartingIndex + i, AddCell(e.NewItems[i], ItemTemplate));
					break;
				case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0:
					var moved = _cells.GetRange(e.OldStartingIndex, e.OldItems.Count);
					_cells.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
					_cells.InsertRange(e.NewStartingIndex, moved);
					break;
				default:
					Rebuild();
					break;
			}
		}

		void RemoveCells(int index, int count)
		{
			var removed = _cells.GetRange(index, count);
			_cells.RemoveRange(index, count);
			foreach (var cell in removed)
				RemoveChild(cell);
		}
	}
}
