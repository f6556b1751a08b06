/*
 * Holds one menu entry's title, title color and icon, plus a target page type and page instance.
 */
using System;

using Xamarin.Forms;

namespace IXRIREX
{
    public class IxrirexMenuItem
    {
        public string Title { get; set; }
        public Color TitleColor { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public Page Page { get; set; }
    }
}
