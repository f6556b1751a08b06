/*
 * Loads a page of tags on construction. SaveSelection writes the ids of the checked tags onto the
 * current user and saves that user.
 */
using System;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Linq;

namespace IXRIREX
{
    public class FirstTimePageViewModel : ViewModel
    {
        private ObservableCollection<Tag> _tags;
        public ObservableCollection<Tag> Tags { get { return _tags; } set { SetProperty(ref _tags, value); } }

        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public FirstTimePageViewModel()
        {
            // Reload is async void, so Tags stays null until GetTags returns, and SaveSelection
            // needs Tags loaded first.
            Reload();
        }

        public async void Reload()
        {
            Tags = await RestClient.GetTags(8, 1);
        }

        public async void SaveSelection()
        {
            var selected = Tags.Where(T => T.IsChecked).Select(T => T.Id).ToList();
            if (selected != null && selected.Count > 0)
            {
                var _user = await RestClient.GetUser(IxrirexConstants.USER_ID);
                // Replaces the user's whole tag list with the selection rather than adding to it.
                _user.Tags = new ObservableCollection<string>(selected);
                await RestClient.SaveUser(_user);
            }
        }
    }
}
