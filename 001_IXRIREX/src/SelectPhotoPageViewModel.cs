/*
 * Backs a photo picker. On appearance it rebuilds Photos as a "take photo" placeholder followed by
 * the device's gallery images. Choosing a tile either captures a camera photo or takes the gallery
 * item's stream; in both cases it pops the picker and broadcasts the stream as
 * "song-image-selected". DummyAddPhotoModel carries each tile's image source, its stream and
 * whether it is the placeholder.
 */
using System;
using FFImageLoading.Transformations;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Data;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using static IXRIREX.Converter;
using System.IO;
using TwinTechs.Example;

namespace IXRIREX
{
    public class SelectPhotoPageViewModel : ViewModel
    {
        /// <summary>
        /// Assigned the captured camera photo in PhotoSelectedCommand.
        /// </summary>
        private DummyAddPhotoModel _Photo;
        private ObservableCollection<DummyAddPhotoModel> _Photos = new ObservableCollection<DummyAddPhotoModel>();
        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();


        public ObservableCollection<DummyAddPhotoModel> Photos
        {
            get
            {
                return _Photos;
            }
            set
            {
                SetProperty(ref _Photos, value);
            }
        }

        public DummyAddPhotoModel Photo
        {
            get
            {
                return _Photo;
            }
            set
            {
                SetProperty(ref _Photo, value);
            }
        }

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }

        public SelectPhotoPageViewModel()
        {
        }

        public override async void OnViewAppearing()
        {
            var trigger = new EventTrigger()
            {
                Event = nameof(IxrirexListView.ItemAppearing)
            };

            trigger.Actions.Add(new ItemAppearingTrigger());

            Triggers.Add(trigger);

            // The full list is assembled here first, so Photos receives the placeholder and the
            // gallery items in one AddAll after the await.
            var galleryImages = new ObservableCollection<DummyAddPhotoModel>();

            // Both branches put the placeholder (IsDefault true, no image) first; an existing
            // Photos is cleared so repeat appearances do not duplicate entries.
            if (Photos == null)
            {
                Photos = new ObservableCollection<DummyAddPhotoModel>();
                galleryImages.Add(new DummyAddPhotoModel { Photo = null, IsDefault = true });
            }
            else
            {
                Photos.Clear();
                galleryImages.Add(new DummyAddPhotoModel { Photo = null, IsDefault = true });
            }

            // Gallery images come from IGalleryImageService through DependencyService and are
            // copied into a collection before being appended after the placeholder.
            ObservableCollection<DummyAddPhotoModel> observableCollection = new ObservableCollection<DummyAddPhotoModel>(await DependencyService.Get<IGalleryImageService>().GetGalleryImages());

            IxrirexConstants.AddAll(galleryImages, observableCollection);

            // With three gallery images, for example, Photos ends as placeholder, image 1, image
            // 2, image 3.
            IxrirexConstants.AddAll(Photos, galleryImages);
        }

        public override void OnViewDisappearing()
        {
        }

        public Command<DummyAddPhotoModel> PhotoSelectedCommand
        {
            get
            {
                return new Command<DummyAddPhotoModel>(async (obj) =>
                {

                    // IsDefault picks the branch: the placeholder starts the camera, while any
                    // other item's Stream is sent as it is.
                    if (obj.IsDefault)
                    {
                        if (CrossMedia.Current.IsCameraAvailable)
                        {

                            // The capture and any alert run on the main thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (CrossMedia.Current.IsTakePhotoSupported)
                                {
                                    // The photo is stored under the directory "IxrirexImages"; if
                                    // TakePhotoAsync returns null, nothing further happens and the
                                    // picker stays open.
                                    Plugin.Media.Abstractions.MediaFile im = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                                    {
                                        Directory = "IxrirexImages"
                                    });

                                    if (im != null)
                                    {
                                        // This image source opens a new stream from the file each
                                        // time it loads, and a separate GetStream call supplies
                                        // the stream that is sent in the message.
                                        Photo = new DummyAddPhotoModel
                                        {
                                            IsDefault = false,
                                            Photo = ImageSource.FromStream(() =>
                                            {

                                                var content = im.GetStream();
                                                return (content);
                                            })
                                        };

                                        // The pop is awaited before sending, so receivers get the
                                        // stream with the picker already off the stack.
                                        await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                                        MessagingCenter.Send<MessagingPage, Stream>(IxrirexConstants.MESSAGE_PAGE, "song-image-selected", im.GetStream());
                                    }
                                }
                                else
                                {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Un-Supported", "OK");
                                }
                            });

                        }
                        else
                        {
                            // When no camera is available, only a warning toast appears and the
                            // picker stays open.
                            IxrirexConstants.Toast(ToastType.WARN, "Camera not available", 2);
                        }
                    }
                    else
                    {
                        // Same pop-then-send order as the camera branch, passing the gallery
                        // item's stored Stream.
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                        MessagingCenter.Send<MessagingPage, Stream>(IxrirexConstants.MESSAGE_PAGE, "song-image-selected", obj.Stream);
                    }
                });
            }
        }

        public Command BackCommand
        {
            get
            {
                return new Command(async () =>
               {
                   // Pops the picker without sending any image.
                   await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
               });
            }
        }

        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                });
            }
        }
    }

    /// <summary>
    /// The data contract names its members "photo" and "stream"; IsDefault has no DataMember, so it
    /// is outside the contract.
    /// </summary>
    [DataContract]
    public class DummyAddPhotoModel : ObservableObject
    {
        private ImageSource _photo;
        private Stream _stream;

        [DataMember(Name = "photo")]
        public ImageSource Photo
        {
            get
            {
                return _photo;
            }
            set
            {
                SetProperty(ref _photo, value);
            }
        }

        [DataMember(Name = "stream")]
        public Stream Stream
        {
            get
            {
                return _stream;
            }
            set
            {
                SetProperty(ref _stream, value);
            }
        }

        /// <summary>
        /// True only for the "take photo" placeholder that OnViewAppearing puts first in Photos.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
