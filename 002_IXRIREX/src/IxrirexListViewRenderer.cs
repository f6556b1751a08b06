/*
 * Renders IxrirexListView on Android and reports scrolling and top-of-list touches back to the
 * element. When HandleScroll is set, the native Scroll event is hooked once. Each scroll then
 * raises FireScrollEvent with an estimated pixel offset and the first visible position. The offset
 * is rebuilt from a cache of row heights, and ScrollToPosition changes on the element smoothly
 * scroll the native list.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using IXRIREX;
using IXRIREX.Droid;

[assembly: ExportRenderer(typeof(IxrirexListView), typeof(IxrirexListViewRenderer))]
namespace IXRIREX.Droid
{
    public class IxrirexListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// Prevents ListViewScrolled from being subscribed more than once across repeated element
        /// changes.
        /// </summary>
        bool IsInit = false;
        public IxrirexListViewRenderer()
        {
        }

        /// <summary>
        /// Unhooks both handlers before base disposal so the element and native list stop calling
        /// into this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            
            var off = Element as IxrirexListView;
            if (off != null)
            {
                off.PropertyChanged -= ElementPropertyChanged;
            }

            if (Control != null && off.HandleScroll)
            {
                Control.Scroll -= ListViewScrolled;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Row heights keyed by adapter position, filled by GetYPosition only for rows that have
        /// been first visible; a recorded height is never replaced.
        /// </summary>
        Dictionary<int, int> listViewItemHeights = new Dictionary<int, int>();  
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            var lvw = Element as IxrirexListView;
          
            // Moves the property-changed subscription from the old element to the new one so
            // ScrollToPosition changes reach ElementPropertyChanged.
            if (e.OldElement != null)

              (e.OldElement as IxrirexListView).PropertyChanged -= ElementPropertyChanged;

            if (e.NewElement != null)

             (e.NewElement as IxrirexListView).PropertyChanged += ElementPropertyChanged;

            // Needs both the element and the native control; IsInit limits the Scroll hook to one
            // subscription even if the element changes.
            if (lvw != null && Control != null && !IsInit && lvw.HandleScroll)
            {
                Control.Scroll += ListViewScrolled;
                IsInit = true;
            }
                
        }
        void ListViewScrolled(object sender, global::Android.Widget.AbsListView.ScrollEventArgs e)
        {
            var lvw = Element as IxrirexListView;

            if (lvw != null)
            {

                if (e.FirstVisibleItem == 0)
                {
                    lvw.FireScrollEvent(new ScrollEventArgs()
                    {
                        Y = GetYPosition(),
                        AndroidFirstPostionVisible = e.FirstVisibleItem
                    });
                }
                else
                {
                    lvw.FireScrollEvent(new ScrollEventArgs()
                    {
                        Y = GetYPosition(),
                        AndroidFirstPostionVisible = e.FirstVisibleItem
                    });
                }
            }
        }
        /// <summary>
        /// Estimates the vertical offset in pixels as the first child's negated Top plus the cached
        /// heights of all rows above it. Example: first visible position 2, child Top -30, cached
        /// heights 100 and 120 give 30 + 220 = 250. A row never recorded counts as 0, which lowers
        /// the estimate.
        /// </summary>
        int GetYPosition()
        {
            if (Control != null)
            {
                var v = Control.GetChildAt(0);
                if (v != null)
                {
                    int scrollY = -v.Top;
                    // Records the current first row's height the first time it becomes first
                    // visible.
                    if (!this.listViewItemHeights.ContainsKey(Control.FirstVisiblePosition))
                        this.listViewItemHeights.Add(Control.FirstVisiblePosition, v.Height);
                    for (int i = 0; i < Control.FirstVisiblePosition; ++i)
                    {
                        if (this.listViewItemHeights.ContainsKey(i) && this.listViewItemHeights[i] != 0)
                            scrollY += this.listViewItemHeights[i]; //add all heights of the views that are gone
                    }
                    return scrollY;
                }
            }
            // Returns 0 when there is no native control or no visible child, as with an empty
            // list.
            return 0;
        }

        void ElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tv = Element as IxrirexListView;
            if (tv != null)
            {
                // Only ScrollToPosition changes are handled, and the value is used as an adapter
                // position.
                if (e.PropertyName == IxrirexListView.ScrollToPositionProperty.PropertyName)
                {
                    if (Control != null)
                    {
                        Control.SmoothScrollToPosition(tv.ScrollToPosition);
                    }
                }
            }
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

        }

        /// <summary>
        /// Fires top-swipe start on touch down and end on touch up, but only while the first row is
        /// visible. Every touch still goes to the base, so normal interception is unchanged.
        /// </summary>
        public override bool OnInterceptTouchEvent(global::Android.Views.MotionEvent ev)
        {
            if(ev.Action == global::Android.Views.MotionEventActions.Down && Control.FirstVisiblePosition == 0)
            {
                var a = Element as IxrirexListView;
                a.FireTopSwipe(IxrirexListView.Swipe.Start, GetYPosition());
                return base.OnInterceptTouchEvent(ev);
            }
            if (ev.Action == global::Android.Views.MotionEventActions.Up && Control.FirstVisiblePosition == 0)
            {
                var a = Element as IxrirexListView;
                a.FireTopSwipe(IxrirexListView.Swipe.End, GetYPosition());
                
            }
            return base.OnInterceptTouchEvent(ev);
        }
        
    }
}
