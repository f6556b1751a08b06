/*
 * Bindable view that holds camera state: which camera to use, whether it is recording, and the
 * paths of the recorded file and its image. Every property is registered with a TwoWay default
 * binding mode, so a value set on the view flows back to a bound source, not only from the source
 * to the view.
 */
using Xamarin.Forms;

using XLabs.Platform.Services.Media;

namespace IXRIREX
{
	public class IxrirexCameraView : View
	{
		/// <summary>
		/// Defaults to default(CameraDevice), the enum's zero value, until a binding or setter
		/// supplies one.
		/// </summary>
		public static readonly BindableProperty CameraProperty =
			BindableProperty.Create(nameof(Camera),
				typeof(CameraDevice), 
				typeof(IxrirexCameraView), 
				default(CameraDevice), BindingMode.TwoWay);
				
		public CameraDevice Camera
		{
			get { return (CameraDevice)GetValue(CameraProperty); }
			set {SetValue(CameraProperty, value); }
		}

		public static readonly BindableProperty RecordingProperty =
			BindableProperty.Create(nameof(Recording),
				typeof(bool), 
				typeof(IxrirexCameraView), 
				default(bool), BindingMode.TwoWay);
		
		public bool Recording
		{
			get { return (bool)GetValue(RecordingProperty); }
			set {SetValue(RecordingProperty, value); }
		}

		/// <summary>
		/// Both path properties default to null, so null means no path has been set.
		/// </summary>
		public static readonly BindableProperty RecordingFilePathProperty =
			BindableProperty.Create(nameof(RecordingFilePath),
				typeof(string), 
				typeof(IxrirexCameraView), 
				null, BindingMode.TwoWay);
		
		public string RecordingFilePath
		{
			get { return (string)GetValue(RecordingFilePathProperty); }
			set {SetValue(RecordingFilePathProperty, value); }
		}

		public static readonly BindableProperty RecordingImageFilePathProperty =
			BindableProperty.Create(nameof(RecordingImageFilePath),
				typeof(string), 
				typeof(IxrirexCameraView), 
				null, BindingMode.TwoWay);
		
		public string RecordingImageFilePath
		{
			get { return (string)GetValue(RecordingImageFilePathProperty); }
			set {SetValue(RecordingImageFilePathProperty, value); }
		}
	}
}
