/*
 * A view model for a list of projects. Each time the view appears, it fetches the user's projects
 * through the REST client and refills the bound collection, then adds an ItemAppearing event
 * trigger. Tapping a video project loads that project's parts and stores its first video part in
 * the shared IxrirexConstants.SELECTED_FOR_RECORDING. It then fetches that part's media and pushes
 * an edit page built from the feed item and the project. The other commands pop the shared
 * navigation page or push the setup or video-recording pages.
 */
using System;
using System.Linq;
using System.Windows.Input;
using PushNotification.Plugin;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using XLabs.Platform.Services.Media;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using DLToolkit.Forms.Controls;
using Plugin.MediaManager;
using FFImageLoading.Transformations;
using FFImageLoading.Svg.Forms;
using Badge.Plugin;
using FFImageLoading.Forms;
using TwinTechsFormsExample;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Forms;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Animations;
using Plugin.CrossPlatformTintedImage.Abstractions;

namespace IXRIREX
{
    public class ProjectsViewModel : ViewModel
    {

        /// <summary>
        /// Resolved once, when the view model is constructed, from the Xamarin.Forms
        /// DependencyService.
        /// </summary>
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        public ICommand ProjectTappedCommand { get; set; }
        
        ObservableCollection<Project> _Projects = new ObservableCollection<Project>();
        public ObservableCollection<Project> Projects
        {
            get { return _Projects; }
            set
            {
                SetProperty(ref _Projects, value);
            }
        }

        ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set
            {
                SetProperty(ref _triggers, value);
            }
        }

        public ProjectsViewModel()
        {
            ProjectTappedCommand = new Command<Project>(ProjectTapped);
        }

        public async override void OnViewAppearing()
        {
            var _projects = await RestClient.GetProjects(IxrirexConstants.USER_ID, 100, 0);
            // Only the counts are compared. If 5 projects are shown and the server returns 5
            // different ones, the list is not refreshed.
            if (Projects.Count != _projects.Count)
            {
                try
                {
                    // An exception from Clear is swallowed, and AddAll still runs afterwards.
                    Projects.Clear();
                }
                catch (Exception) { }

                IxrirexConstants.AddAll(Projects, _projects);
            }

            // A new trigger is appended on every appearance, so Triggers grows by one each time
            // OnViewAppearing runs.
            EventTrigger appearingTrigger = new EventTrigger();
            appearingTrigger.Event = "ItemAppearing";
            appearingTrigger.Actions.Add(new ItemAppearingTrigger());
            Triggers.Add(appearingTrigger);
        }

        

        public Command BackCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }

        public Command RecordVoiceCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Clears the shared selection so the setup page starts with no part selected.
                    IxrirexConstants.SELECTED_FOR_RECORDING = null;
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectsSetupViewModel, Page>() as Page);
                });
            }
        }

        public Command RecordVideoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<RecordVideoViewModel, Page>() as Page);
                });
            }
        }

        #region Cleanup
        /// <summary>
        /// Does nothing, so Projects and Triggers keep their contents between appearances.
        /// </summary>
        public override void OnViewDisappearing()
        {
        }
        #endregion
        
        private async void ProjectTapped(Project project)
        {
            // Any exception from the fetches or the navigation is caught and discarded, and the
            // user stays on this page with no message.
            try
            {
              
                // Null projects and non-video projects are ignored.
                if (null != project && project.IsVideo)
                {
                    
                    FeedItem feed = null;
                    project.Parts = await RestClient.GetProjectParts(project.Id, IxrirexConstants.USER_ID);
                    // Holds the first part of type Video, or null when the project has none.
                    IxrirexConstants.SELECTED_FOR_RECORDING = project?.Parts.FirstOrDefault(P => P.Type == RecordingType.Video);
                    if (null != IxrirexConstants.SELECTED_FOR_RECORDING)
                    {
                        var media = await RestClient.GetMedia(new Media { Id = IxrirexConstants.SELECTED_FOR_RECORDING.MediaId });
                        // feed stays null when there is no video part or the media Id is blank,
                        // and the edit page is still pushed.
                        if (!string.IsNullOrWhiteSpace(media.Id))
                        {
                            feed = Converter.ToFeedItem(media);
                        }
                    }
                    // The callback gives the new EditRecordingViewModel the feed, which may be
                    // null, and the tapped project.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm,v)=>{
                            vm.Init(feed, project);
                        
                    }) as Page);
                        
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The action the ItemAppearing trigger runs. Invoke queues a delegate on the UI thread
        /// through Device.BeginInvokeOnMainThread.
        /// </summary>
        class ItemAppearingTrigger:TriggerAction<IxrirexListView>
        {
             protected override void Invoke(IxrirexListView sender)
            {
                         Device.BeginInvokeOnMainThread(()=>
                {

                });
             }
        }

        
    }
}
