/*
 * Contract that reads the duration of the audio file at a path as a double.
 */
namespace IXRIREX
{
    public interface IAudioInfoService
    {
        double GetDuration(string filePath);
    }
}
