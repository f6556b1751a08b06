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
        int _selectedSegment = -1;

        public event EventHandler<int> SelectedSegmentChanged;

        public Color TintColor { get; set; }
        public List<string> Segments { get; } = new List<string>();

        /// <summary>Index of the selected segment; changing it raises SelectedSegmentChanged.</summary>
        public int SelectedSegment
        {
            get { return _selectedSegment; }
            set
            {
                if (_selectedSegment != value)
                {
                    _selectedSegment = value;
                    SelectedSegmentChanged?.Invoke(this, value);
                }
            }
        }

        public void AddSegment(string title)
        {
            Segments.Add(title);
        }
    }
}
