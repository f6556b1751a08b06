/*
 * Recording contract whose StopRecording returns a string.
 */
namespace IXRIREX
{
    public interface IRecordService
    {
        void InitializeRecordingSession();

        void StartRecording();

        string StopRecording();

        bool IsRecording();
    }
}
