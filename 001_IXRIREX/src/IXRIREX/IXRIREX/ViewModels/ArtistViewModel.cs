/*
 * View model behind ArtistPage. It exposes the Artists collection the list binds to, a Triggers
 * collection, and BackCommand, which pops the shared IXRIREX_NAV_PAGE. Both collection setters go
 * through SetProperty, so replacing a collection notifies bindings. Each time the view appears,
 * another ItemAppearing event trigger is appended to Triggers.
 */
using System;
using System.Collections.ObjectModel;
using XLabs.Forms.Services;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;


namespace IXRIREX
{
    public class ArtistViewModel : ViewModel
    {

        private ObservableCollection<User> _Artists = new ObservableCollection<User>();
        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        public ObservableCollection<User> Artists
        {
            get { return _Artists; }
            set { SetProperty(ref _Artists, value); }
        }
        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }
        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public Command BackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }
        public ArtistViewModel()
        {
        }

        #region "Events"
        public async override void OnViewAppearing()
        {
            var count = Artists.Count;
            EventTrigger trigger = new EventTrigger() { Event = "ItemAppearing" };
            trigger.Actions.Add(new ItemAppearingTrigger());
            Triggers.Add(trigger);
        }
        public override void OnViewDisappearing()
        {

        }
        #endregion
        /// <summary>
        /// Trigger action attached to the ItemAppearing event in OnViewAppearing. Invoke receives
        /// the list view and posts to the main thread.
        /// </summary>
        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }
    }
}
