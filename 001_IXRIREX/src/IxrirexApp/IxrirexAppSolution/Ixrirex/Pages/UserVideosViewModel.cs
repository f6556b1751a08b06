/*
 * Holds a list of songs under the name Videos and a set of view triggers for a user's videos page.
 * Each time the view appears, OnViewAppearing adds an ItemAppearing trigger. The trigger's action
 * only queues an empty callback on the main thread, so nothing is loaded when items appear.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;


using XLabs.Ioc;
using XLabs;
using System.Net.Security;
using Xamarin.Forms.Xaml;

namespace IXRIREX
{
	public class UserVideosViewModel : global::XLabs.Forms.Mvvm.ViewModel
	{
		public UserVideosViewModel ()
		{

		}

		private System.Collections.ObjectModel.ObservableCollection<Song> _Videos = new System.Collections.ObjectModel.ObservableCollection<Song>();
		#region Triggers and Behaviors
		private System.Collections.ObjectModel.ObservableCollection<TriggerBase> _triggers = new System.Collections.ObjectModel.ObservableCollection<TriggerBase>();
		#endregion
		/// <summary>
		/// Starts as an empty collection; nothing shown here fills it, so any items must come from
		/// outside.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<Song> Videos
		{
			get
			{
				return _Videos;
			}

			set
			{
				SetProperty(ref _Videos, value);
			}
		}
		public System.Collections.ObjectModel.ObservableCollection<TriggerBase> Triggers { get { return _triggers; } set { SetProperty (ref _triggers, value); }}

		public  override async void OnViewAppearing()
		{

			#region Triggers and Behaviors
			var trigger5 = new EventTrigger { Event = "ItemAppearing" };
			trigger5.Actions.Add(new ItemAppearingTrigger());
			Triggers.Add(trigger5);
			#endregion
		}
		public override void OnViewDisappearing()
		{

		}
		private class ItemAppearingTrigger : TriggerAction<IXRIREX.IxrirexListView>
		{
			protected override void Invoke(IXRIREX.IxrirexListView sender)
			{
				// The queued callback has no body, so invoking the trigger changes no state.
				Device.BeginInvokeOnMainThread(async () =>
				{
				});

			}
		}
	}
}
