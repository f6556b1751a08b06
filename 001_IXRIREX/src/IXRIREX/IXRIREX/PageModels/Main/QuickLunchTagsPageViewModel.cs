/*
 * Loads tags in the background each time the view appears and exposes them through the bindable
 * Tags property. The work runs off the UI thread, but IsBusy and Tags are only ever changed on the
 * main thread. A screen-view event is sent after the load whether it succeeded or failed.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class QuickLunchTagsPageViewModel : ViewModel
    {
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        ObservableCollection<Tag> _tags;

        public ObservableCollection<Tag> Tags
        {
            get
            {
                return _tags;
            }

            set
            {
                SetProperty(ref _tags, value, "Tags");
            }
        }

        public override void OnViewAppearing()
        {
            Task.Run(async () => {

                // Waits 300 ms before the busy state is shown and before the fetch starts.
                await Task.Delay(300);
                Device.BeginInvokeOnMainThread(() => IsBusy = true);

                try
                {
                    var tags = (await RestClient.GetTags(8, 1));
                    Device.BeginInvokeOnMainThread(() => Tags = tags);
                }
                catch (Exception ex)
                {
                    // A failed fetch is only written to debug output, and Tags keeps its previous
                    // value.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() => IsBusy = false);
                }

                // Sent after the finally block, so the screen event fires even when GetTags threw.
                MessagingCenter.Send(
                    ApplicationMessagingPage.Page,
                    "mix-event",
                    new IxrirexMixEvent
                    {
                        EventType = IxrirexMixEventType.Screen,
                        Properties = new System.Collections.Generic.Dictionary<string, object>
                        {
                            {"page", "tags"}
                        }
                    });

                return false;
            });
        }
    }
}
