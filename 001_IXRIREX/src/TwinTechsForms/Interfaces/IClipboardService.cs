/*
 * Contract with a single method that copies the given text to the clipboard.
 */
namespace IXRIREX
{
    public interface IClipboardService
    {
        void CopyToClipboard(string text);
    }
}
