/*
 * An image button that also carries an integer ImagePosition.
 */
namespace IXRIREX
{
    public class SlideImage : CachedImageButton
    {
        public int ImagePosition { get; set; }
    }
}
