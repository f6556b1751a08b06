/*
 * Films video from the device camera for an IxrirexCameraView and gives the finished file back
 * through the view's RecordingFilePath. It turns the view's Recording property into calls to
 * StartRecording and StopRecording. The camera, recorder and path fields are the state these
 * methods share. A non-null recorder means a recording is running. ReleaseRecorder frees the
 * camera and the recorder after a stop, a failed start or disposal.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.Hardware;
using Android.Media;
using Android.Views;
using IXRIREX;
using IXRIREX.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Platform.Services.Media;

[assembly: ExportRenderer(typeof(IxrirexCameraView), typeof(IxrirexCameraViewRenderer))]
namespace IXRIREX.Droid
{
    /// <summary>Films through the view's camera while its Recording is on; when it stops, the movie's path becomes its RecordingFilePath.</summary>
    public class IxrirexCameraViewRenderer : ViewRenderer<IxrirexCameraView, SurfaceView>
    {
        Camera camera;
        MediaRecorder recorder;
        string path;

        protected override void OnElementChanged(ElementChangedEventArgs<IxrirexCameraView> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                SetNativeControl(new SurfaceView(Context));
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == IxrirexCameraView.RecordingProperty.PropertyName)
            {
                // The renderer reacts only to this property changing, so a view that starts with
                // Recording already true does not film until the property changes again.
                if (Element.Recording)
                {
                    StartRecording();
                }
                else
                {
                    StopRecording();
                }
            }
        }

        void StartRecording()
        {
            // A second true while already recording is ignored instead of opening the camera a
            // second time.
            if (recorder != null)
            {
                return;
            }
            // Camera id 1 is used for the front camera and id 0 for any other choice, and the same
            // id selects the quality profile below.
            var cameraId = Element.Camera == CameraDevice.Front ? 1 : 0;
            try
            {
                camera = Camera.Open(cameraId);
                // Android requires the camera to be unlocked before the recorder can take it over
                // through SetCamera.
                camera.Unlock();
                // The timestamp goes down to milliseconds, so recordings started at different
                // times get different file names.
                path = Path.Combine(IxrirexConstants.FilePath, "video-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".mp4");
                recorder = new MediaRecorder();
                recorder.SetCamera(camera);
                recorder.SetAudioSource(Android.Media.AudioSource.Camcorder);
                recorder.SetVideoSource(VideoSource.Camera);
                // Android needs the sources set before SetProfile, and the output file and preview
                // set before Prepare and Start.
                recorder.SetProfile(CamcorderProfile.Get(cameraId, CamcorderQuality.High));
                recorder.SetOutputFile(path);
                recorder.SetPreviewDisplay(Control.Holder.Surface);
                recorder.Prepare();
                recorder.Start();
            }
            catch
            {
                // A start that fails partway frees whatever was opened, so the next start can open
                // the camera again, and the error still propagates.
                ReleaseRecorder();
                throw;
            }
        }

        void ReleaseRecorder()
        {
            recorder?.Release();
            recorder = null;
            camera?.Release();
            camera = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseRecorder();
            }
            base.Dispose(disposing);
        }

        void StopRecording()
        {
            if (recorder == null)
            {
                return;
            }
            recorder.Stop();
            ReleaseRecorder();
            // The path is published only after Stop has finished writing the file.
            Element.RecordingFilePath = path;
        }
    }
}
