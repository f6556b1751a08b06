/*
 * Handles push-notification events from the plugin. An incoming message can open a remote profile
 * page, start a track, or show a toast, and registration changes are sent to the server through
 * the REST client. The id returned by the server's device registration is cached in the
 * user-account blob cache under "-device-registered-". OnRegistered writes that id and
 * OnUnregistered reads it to mark the same record inactive. Each handler posts its work to the
 * main thread, and the caller does not wait for it to finish.
 */
using System;
using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;
using Akavache;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class CrossPushNotificationListener : IPushNotificationListener
    {
        /// <summary>
        /// Resolved once per listener through the Xamarin.Forms dependency service; every server
        /// call in this class goes through it.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();
        /// <summary>
        /// Shared now-playing view model; its IsPlaying flag decides whether a pushed track is
        /// played or only announced with a toast.
        /// </summary>
        private NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
        /// <summary>
        /// Reads the payload keys userid, mediaid and alert: userid pushes a profile page, mediaid
        /// fetches a track, and with neither only the alert toast is shown.
        /// </summary>
        void IPushNotificationListener.OnMessage(JObject parameters, DeviceType deviceType)
        {
            if (parameters["userid"] != null)
            {
                // Set before the push below, so it already holds this notification's user when the
                // profile page is created.
                IxrirexConstants.REMOTE_USER_ID = parameters["userid"].ToString();               
                // Navigation and playback run on the main thread, and OnMessage returns before
                // this work completes.
                Device.BeginInvokeOnMainThread(async () =>
                {

                    // The track lookup below starts only after this push has completed.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileRemotePageViewModel, Xamarin.Forms.Page>() as Xamarin.Forms.Page);

                    if (parameters["mediaid"] != null)
                    {
                        // Looks the track up by id alone; the result may be null or have no
                        // stream, and then nothing plays.
                        var track = await RestClient.GetMedia(new Media() { Id = parameters["mediaid"].ToString() });

                        // An ongoing playback is not interrupted; the alert text is shown as a
                        // success toast with duration argument 5.
                        if (_vm.IsPlaying)
                        {
                            IxrirexConstants.Toast(ToastType.SUCCESS, parameters["alert"].ToString(), 5);
                        }
                        else if (track != null && track.Stream != null)
                        {
                            // NOW_PLAYING is replaced before playback starts, and its streaming
                            // URL is made absolute through the REST client.
                            IxrirexConstants.NOW_PLAYING = Converter.ToFeedItem(track);
                            await _vm.MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl,RestClient));
                        }
                    }
                });
            }
            else
            {
                // Without a userid no page is pushed, and the same play-or-toast logic runs
                // directly.
                if (parameters["mediaid"] != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var track = await RestClient.GetMedia(new Media() { Id = parameters["mediaid"].ToString() });

                        if (_vm.IsPlaying)
                        {
                            IxrirexConstants.Toast(ToastType.SUCCESS, parameters["alert"].ToString(), 5);
                        }
                        else if (track != null && track.Stream != null)
                        {
                            IxrirexConstants.NOW_PLAYING = Converter.ToFeedItem(track);
                            await _vm.MediaPlayer.Play(await IxrirexConstants.ToAbsoluteStreamingUrl(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl,RestClient));
                        }
                    });
                }
                else
                {
                    // Neither userid nor mediaid is present, so only the alert text is shown.
                    IxrirexConstants.Toast(ToastType.SUCCESS, parameters["alert"].ToString(), 5);
                }
            }
        }

        /// <summary>
        /// Reads two cached values: the registration id under "-device-registered-" goes into
        /// UserId, and the value under USER_ID_KEY goes into DeviceRegisteredId.
        /// </summary>
        void IPushNotificationListener.OnRegistered(string Token, DeviceType deviceType)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Catch turns a failed read, such as a missing key, into null, so a first run
                // counts as unregistered.
                var UserId = await BlobCache.UserAccount.GetObject<string>("-device-registered-")
                    .Catch(Observable.Return((string)null));
                var DeviceRegisteredId = await BlobCache.UserAccount.GetObject<string>(IxrirexConstants.USER_ID_KEY)
                    .Catch(Observable.Return((string)null));

                if (UserId == null){
                    //when it's new device or new login. should register for the new device.

                    var result = await RestClient.SaveDeviceRegistration(new DeviceRegistration(){
                        DeviceId = IxrirexConstants.DEVICE.Id,
                        DeviceToken = Token,
                        DeviceType = deviceType.ToString(),
                        UserId = DeviceRegisteredId,
                        Status = true
                    });
                    // The update branch below and OnUnregistered later send this cached id back as
                    // the registration Id.
                    await BlobCache.UserAccount.InsertObject("-device-registered-", result.Id);
                }else{
                    //when user open app not at first or get new notification token.

                    if (UserId != null){
                        //for the updating the status of device, registered.
                        var result = await RestClient.SaveDeviceRegistration(new DeviceRegistration()
                        {
                            Id=UserId,
                            UserId=DeviceRegisteredId,
                            Status = true
                        });

                        //to prevent the case when the user have logged out from other device.
                        if(result == null || result.Id == null){
                            // A full registration with device id, token and type is created again,
                            // and its new id replaces the cached one.
                            var result1 = await RestClient.SaveDeviceRegistration(new DeviceRegistration(){
                                DeviceId = IxrirexConstants.DEVICE.Id,
                                DeviceToken = Token,
                                DeviceType = deviceType.ToString(),
                                UserId = DeviceRegisteredId,
                                Status = true
                            });
                            await BlobCache.UserAccount.InsertObject("-device-registered-", result1.Id);
                        }
                    }
                }
            });
        }

        void IPushNotificationListener.OnUnregistered(DeviceType deviceType)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Unlike OnRegistered, a failed read is swallowed here; isRegistered then stays
                // false and no server call is made.
                string deviceRegisteredId = null;
                bool isRegistered = false;
                try
                {
                    deviceRegisteredId = await BlobCache.UserAccount.GetObject<string>("-device-registered-");
                    isRegistered = true;
                }
                catch (Exception)
                {
                }

                // Only the cached id, the current USER_ID and Status false are sent; the device id
                // and token are left unset.
                if (isRegistered)
                {
                    //for the updating the status of device, unregisterd.
                    await RestClient.SaveDeviceRegistration(new DeviceRegistration()
                    {
                        Id = deviceRegisteredId,
                        UserId =IxrirexConstants.USER_ID,
                        Status = false
                    });
                }
            });
        }

        /// <summary>
        /// Errors reported by the plugin are ignored.
        /// </summary>
        void IPushNotificationListener.OnError(string message, DeviceType deviceType)
        {
        }

        /// <summary>
        /// Every notification is shown, whatever its content.
        /// </summary>
        bool IPushNotificationListener.ShouldShowNotification()
        {
            return true;
        }
    }
}
