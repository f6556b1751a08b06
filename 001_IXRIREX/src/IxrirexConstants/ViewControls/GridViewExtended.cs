/*
 * Shows each item of a bindable ItemsSource as a child view of this Grid. The whole grid is
 * rebuilt when the source is replaced, and also when the source raises CollectionChanged.
 * ShowItems creates one view per item from ItemTemplate, binds it to the item, applies any fixed
 * size, attaches a tap that raises ItemSelected with that item, and places it into a column and
 * row by its index. The other settings are plain properties, so changing them takes effect only at
 * the next rebuild.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;
using XLabs;

namespace IXRIREX
{
    /// <summary>
    /// A grid of items: one view per item of ItemsSource, made from ItemTemplate (a view or a cell), laid out in one row
    /// (IsHorizontal) or in rows of MaxItemsPerRow; tapping an item raises ItemSelected.
    /// </summary>
    public class GridViewExtended : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(GridViewExtended), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GridViewExtended)bindable).OnItemsSourceChanged(oldValue as IEnumerable, newValue as IEnumerable));

        public event EventHandler<GridEventArgs<object>> ItemSelected;

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get; set; }
        public double ItemWidth { get; set; }
        public double ItemHeight { get; set; }
        public bool IsHorizontal { get; set; }
        public bool IsScrollEnabled { get; set; }
        public int MaxItemsPerRow { get; set; }
        public double ContentPaddingTop { get; set; }
        public double ContentPaddingBottom { get; set; }
        public double ContentPaddingLeft { get; set; }
        public double ContentPaddingRight { get; set; }

        /// <summary>
        /// Moving the handler from the old collection to the new one stops a replaced source from
        /// still rebuilding this grid. A plain IEnumerable with no notifications is shown once and
        /// not watched.
        /// </summary>
        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsChanged;
            }
            if (newItems is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsChanged;
            }
            ShowItems();
        }

        /// <summary>
        /// Any change, whether add, remove, move or reset, rebuilds the whole grid and discards the
        /// previous views, rather than patching the one affected item.
        /// </summary>
        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowItems();
        }

        void ShowItems()
        {
            // Clearing first means a null ItemsSource or ItemTemplate leaves an empty grid rather
            // than stale items.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            int index = 0;
            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // A template may produce a ViewCell or a View; for a cell, its View is used and
                // the cell is given this grid as its parent. Templates must produce one of these
                // two types for the cast below to work.
                var cell = content as ViewCell;
                if (cell != null)
                {
                    cell.Parent = this;
                    cell.BindingContext = item;
                }
                var view = cell != null ? cell.View : (View)content;
                view.BindingContext = item;
                // A non-positive ItemWidth or ItemHeight, including the default 0, keeps the
                // template's own size request.
                view.WidthRequest = ItemWidth > 0 ? ItemWidth : view.WidthRequest;
                view.HeightRequest = ItemHeight > 0 ? ItemHeight : view.HeightRequest;
                var tap = new TapGestureRecognizer();
                // The lambda captures this iteration's item, so each view's tap reports its own
                // item.
                tap.Tapped += (sender, e) => ItemSelected?.Invoke(this, new GridEventArgs<object>(item));
                view.GestureRecognizers.Add(tap);

                // In horizontal mode every item goes in row 0, because index % int.MaxValue is the
                // index itself. Otherwise, with MaxItemsPerRow = 3, index 4 goes to column 1, row
                // 1. A MaxItemsPerRow of 0 or less is treated as 1, which gives a single column.
                int perRow = IsHorizontal ? int.MaxValue : Math.Max(MaxItemsPerRow, 1);
                Children.Add(view, index % perRow, index / perRow);
                index++;
            }
        }
    }
}
