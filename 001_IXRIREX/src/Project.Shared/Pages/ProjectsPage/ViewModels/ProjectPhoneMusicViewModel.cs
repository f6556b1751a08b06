/*
 * Lists music from the phone and tracks which row is in the playing state. OnViewAppearing fills
 * Music once from IxrirexConstants.AddPhoneMusic and adds an ItemAppearing trigger. AlbumPlay only
 * flips IsPlaying and the play or stop icon on the rows; it starts no playback itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Plugin.MediaManager;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using TwinTechsFormsExample;

namespace IXRIREX
{
    public class ProjectPhoneMusicViewModel : ViewModel
    {
        public ICommand AlbumTappedCommand { get; set; }
        public ICommand AlbumPlayCommand { get; set; }

        private ObservableCollection<DummyMusicModel> _Music = new ObservableCollection<DummyMusicModel>();

        public ObservableCollection<DummyMusicModel> Music
        {
            get { return _Music; }
            set { SetProperty(ref _Music, value); }
        }

        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set
            {
                SetProperty(ref _triggers, value);
            }
        }

        public ProjectPhoneMusicViewModel()
        {
            AlbumTappedCommand = new Command<DummyMusicModel>(AlbumTapped);
            AlbumPlayCommand = new Command<DummyMusicModel>(AlbumPlay);
        }

        async void AlbumTapped(DummyMusicModel AlbumData)
        {

        }
        void AlbumPlay(DummyMusicModel AlbumData)
        {
            try
            {
                // Only rows whose AlbumType is "Phone" can be toggled; tapping any other kind
                // resets every row to not playing.
                if (AlbumData.AlbumType == "Phone")
                {
                    Music.All(music =>
                        {
                            // Rows are matched by reference, so the tapped object must be the same
                            // instance held in Music.
                            if (music == AlbumData)
                            {
                                // Tapping the playing row again stops it. Tapping an idle row
                                // starts it while the else branch stops all the others, which
                                // leaves at most one row playing.
                                music.IsPlaying = !music.IsPlaying;
                                if (music.IsPlaying)
                                {
                                    music.PlayButtonSource = IxrirexConstants.StopGreenBorderIcon;
                                }
                                else
                                {
                                    music.PlayButtonSource = IxrirexConstants.PlayGreyBorderIcon;
                                }
                            }
                            else
                            {
                                music.IsPlaying = false;
                                music.PlayButtonSource = IxrirexConstants.PlayGreyBorderIcon;
                            }
                            // PropertyChanged for PlayButtonSource is raised by hand for every row
                            // so the bound icon refreshes after the assignment.
                            music.OnPropertyChanged("PlayButtonSource");

                            return true;
                        });
                }
                else
                {
                    Music.All(music =>
                        {

                            music.IsPlaying = false;
                            music.PlayButtonSource = IxrirexConstants.PlayGreyBorderIcon;
                            music.OnPropertyChanged("PlayButtonSource");

                            return true;
                        });
                }


            }
            catch (Exception e)
            {

            }
        }



        public override async void OnViewAppearing()
        {

            // Loading only when the list is empty keeps it across repeat appearances.
            if (Music.Count == 0)
            {
                IxrirexConstants.AddAll(Music, IxrirexConstants.AddPhoneMusic());
            }

            // Adds an EventTrigger for the list's ItemAppearing event that runs
            // ItemAppearingTrigger, whose Invoke queues an empty action on the main thread.
            var trigger = new EventTrigger();
            trigger.Event = "ItemAppearing";
            trigger.Actions.Add(new ItemAppearingTrigger());
            Triggers.Add(trigger);
        }

        public override void OnViewDisappearing()
        {
        }

        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {

                });
            }
        }
    }
}
