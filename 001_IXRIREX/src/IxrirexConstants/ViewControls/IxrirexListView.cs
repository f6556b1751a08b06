using System;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// The app's list: the platform renderer reports scrolling (OnScroll) and pulls at the top of the list (OnTopSwipe),
    /// and scrolls to ScrollToPosition when it is set.
    /// </summary>
    public class IxrirexListView : ListView
    {
        public enum Swipe
        {
            Start,
            End
        }

        public delegate void TopSwipeEventHandler(object sender, Swipe swipe, double y);

        public static readonly BindableProperty ScrollToPositionProperty = BindableProperty.Create(nameof(ScrollToPosition), typeof(int), typeof(IxrirexListView), 0);

        public event EventHandler<ScrollEventArgs> OnScroll;
        public event TopSwipeEventHandler OnTopSwipe;

        public IxrirexListView()
        {
            ItemSelected += OnItemSelected;
        }

        public IxrirexListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemSelected += OnItemSelected;
        }

        /// <summary>Index of the row to scroll to.</summary>
        public int ScrollToPosition { get { return (int)GetValue(ScrollToPositionProperty); } set { SetValue(ScrollToPositionProperty, value); } }
        /// <summary>Whether the renderer reports scrolling.</summary>
        public bool HandleScroll { get; set; }
        /// <summary>When false, a tapped row does not stay selected.</summary>
        public bool AllowsSelection { get; set; } = true;
        public bool RefreshAllowed { get; set; }
        /// <summary>Whether a selected row is drawn in SelectedColor.</summary>
        public bool RunColorSelect { get; set; }
        public Color SelectedColor { get; set; }

        public void FireScrollEvent(ScrollEventArgs args)
        {
            OnScroll?.Invoke(this, args);
        }

        public void FireTopSwipe(Swipe swipe, double y)
        {
            OnTopSwipe?.Invoke(this, swipe, y);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!AllowsSelection && SelectedItem != null)
            {
                SelectedItem = null;
            }
        }
    }
}
