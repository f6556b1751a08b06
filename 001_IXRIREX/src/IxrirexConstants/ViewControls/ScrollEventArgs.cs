/*
 * Carries scroll-position details. The constructor records the running platform from Device.OS and
 * sets the Android first-visible index to 0, while the iOS arrays, flags, cells and Y keep their
 * defaults (null, false, 0) until a caller fills them.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class ScrollEventArgs
    {
        public ScrollEventArgs()
        {
            OS = Device.OS;
            AndroidFirstPostionVisible = 0;
        }
        public TargetPlatform OS { get; set; }
        public int AndroidFirstPostionVisible { get; set; }
        public int[] iOSFirstPositionVisible { get; set; }
        public int[] iOSLastPositionVisible { get; set; }
        public bool iOSFirstRowVisible { get; set; }
        public bool iOSLastRowVisible { get; set; }
        public ViewCell iOSFirstCellVisible { get; set; }
        public ViewCell iOSLastCellVisible { get; set; }
        public double Y { get; set; }

    }
}
