// Stand-in for DLToolkit.Forms.Controls (FlowListView): a ListView whose rows group FlowItemsSource into FlowColumnCount columns,
// each column a view made from FlowColumnTemplate with its item as BindingContext; the rows follow the collection's changes.
// A tap on a column view (its TapGestureRecognizer, or FlowPerformTap) sets FlowLastTappedItem, raises FlowItemTapped and runs
// FlowItemTappedCommand; a row coming into view (the list's ItemAppearing) raises FlowItemAppearing and runs FlowItemAppearingCommand
// for each of its items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
	public class FlowListView : ListView
	{
		public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create("FlowItemsSource", typeof(IList), typeof(FlowListView), null,
			propertyChanged: (b, o, n) => ((FlowListView)b).SourceChanged((IList)o, (IList)n));
		public static readonly BindableProperty FlowColumnCountProperty = BindableProperty.Create("FlowColumnCount", typeof(int), typeof(FlowListView), 1,
			propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
		public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create("FlowColumnTemplate", typeof(DataTemplate), typeof(FlowListView), null,
			propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
		public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create("FlowItemTappedCommand", typeof(ICommand), typeof(FlowListView), null);
		public static readonly BindableProperty FlowItemAppearingCommandProperty = BindableProperty.Create("FlowItemAppearingCommand", typeof(ICommand), typeof(FlowListView), null);
		public static readonly BindableProperty FlowLastTappedItemProperty = BindableProperty.Create("FlowLastTappedItem", typeof(object), typeof(FlowListView), null, BindingMode.OneWayToSource);
		/// <summary>
		/// The infinite-loading properties are only stored in this stub, while the library shows
		/// its loading row and runs FlowLoadingCommand when the end of the list appears.
		/// </summary>
		public static readonly BindableProperty FlowIsLoadingInfiniteProperty = BindableProperty.Create("FlowIsLoadingInfinite", typeof(bool), typeof(FlowListView), false, BindingMode.TwoWay);
		public static readonly BindableProperty FlowIsLoadingInfiniteEnabledProperty = BindableProperty.Create("FlowIsLoadingInfiniteEnabled", typeof(bool), typeof(FlowListView), false);

		public FlowListView()
		{
			ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
			ItemAppearing += (s, e) =>
			{
				foreach (var item in (IEnumerable)e.Item)
				{
					FlowItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item));
					var command = (ICommand)GetValue(FlowItemAppearingCommandProperty);
					if (command != null && command.CanExecute(item))
						command.Execute(item);
				}
			};
		}

		public static void Init()
		{
		}

		public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
		public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }
		public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }
		public ICommand FlowItemTappedCommand { get => (ICommand)GetValue(FlowItemTappedCommandProperty); set => SetValue(FlowItemTappedCommandProperty, value); }
		public object FlowLastTappedItem { get => GetValue(FlowLastTappedItemProperty); set => SetValue(FlowLastTappedItemProperty, value); }

		/// <summary>The column views made for the items, in item order (host/test).</summary>
		public IReadOnlyList<View> FlowColumnViews => TemplatedItems.OfType<FlowRowCell>().SelectMany(c => c.Columns).ToList();

		public event EventHandler<ItemTappedEventArgs> FlowItemTapped;
		public event EventHandler<ItemVisibilityEventArgs> FlowItemAppearing;

		void SourceChanged(IList oldSource, IList newSource)
		{
			if (oldSource is INotifyCollectionChanged oldNotify)
				oldNotify.CollectionChanged -= OnFlowCollectionChanged;
			if (newSource is INotifyCollectionChanged newNotify)
				newNotify.CollectionChanged += OnFlowCollectionChanged;
			BuildRows();
		}

		void OnFlowCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildRows();

		void BuildRows()
		{
			var items = FlowItemsSource?.Cast<object>().ToList();
			var columns = Math.Max(1, FlowColumnCount);
			ItemsSource = items?.Select((item, i) => new { item, row = i / columns }).GroupBy(x => x.row).Select(g => g.Select(x => x.item).ToList()).ToList();
		}

		/// <summary>The user tapped the column view of `item`.</summary>
		public void FlowPerformTap(object item)
		{
			FlowLastTappedItem = item;
			FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
			var command = FlowItemTappedCommand;
			if (command != null && command.CanExecute(item))
				command.Execute(item);
		}

		class FlowRowCell : ViewCell
		{
			readonly FlowListView list;

			public FlowRowCell(FlowListView list)
			{
				this.list = list;
			}

			public List<View> Columns { get; } = new List<View>();

			protected override void OnBindingContextChanged()
			{
				base.OnBindingContextChanged();
				Columns.Clear();
				var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
				for (int c = 0; c < Math.Max(1, list.FlowColumnCount); c++)
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				var items = (BindingContext as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
				for (int c = 0; c < items.Count; c++)
				{
					var item = items[c];
					var template = list.FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.FlowColumnTemplate;
					var content = template?.CreateContent();
					var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
					view.BindingContext = item;
					var tap = new TapGestureRecognizer();
					tap.Tapped += (s, e) => list.FlowPerformTap(item);
					view.GestureRecognizers.Add(tap);
					grid.Children.Add(view, c, 0);
					Columns.Add(view);
				}
				View = grid;
			}
		}
	}
}
