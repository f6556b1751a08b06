using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// A row of segments of which one is selected (drawn by the platform's segmented control).
    /// </summary>
    public class SegmentControl : View
    {
        public event EventHandler<int> SelectedSegmentChanged;

        public Color TintColor { get; set; }
        public List<string> Segments { get; } = new List<string>();

        /// <summary>Index of the selected segment; set from code it raises nothing (as the platform's control).</summary>
        public int SelectedSegment { get; set; } = -1;

        /// <summary>A tap on a segment: selects it and, if it changed, raises SelectedSegmentChanged.</summary>
        public void SendTapped(int index)
        {
            if (SelectedSegment != index)
            {
                SelectedSegment = index;
                SelectedSegmentChanged?.Invoke(this, index);
            }
        }

        public void AddSegment(string title)
        {
            Segments.Add(title);
        }
    }
}
