/*
 * Renders one search result row by keeping three prepared sub-cells, for tags, users and tracks,
 * and swapping the cell's View to match the bound item's runtime type.
 */
using System;
using Xamarin.Forms;
using TwinTechsFormsExample;
using Xamarin.Forms.Internals;
using TwinTechs.Controls;
using FFImageLoading.Forms;
using TwinTechs.Example;
using FFImageLoading.Cache;
using FFImageLoading.Transformations;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Acr.UserDialogs;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;
using static TwinTechs.Example.AppHelper;

namespace IXRIREX
{
    public class SearchResultFastCell : FastCell
    {
        TagFastViewCell TagView = new TagFastViewCell();
        UsersFastViewCell UserView = new UsersFastViewCell();
        TracksFastViewCell TrackView = new TracksFastViewCell();

        protected override void InitializeCell()
        {
            // All three sub-cells are prepared once here, so recycling only swaps views and
            // rebinds, with the tag view as the initial one.
            TagView.PrepareCell();
            UserView.PrepareCell();
            TrackView.PrepareCell();

            View = TagView.View;
        }

        protected override void SetupCell(bool isRecycled)
        {
            // A binding context of none of the three types leaves the previous View and its
            // binding in place.
            if (BindingContext != null)
            {
                if (BindingContext is Tag)
                {
                    View = TagView.View;
                    TagView.BindingContext = BindingContext;
                }
                else if (BindingContext is User)
                {
                    View = UserView.View;

                    UserView.BindingContext = BindingContext;
                }
                else if (BindingContext is Media)
                {
                    View = TrackView.View;

                    TrackView.BindingContext = BindingContext;
                }
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Requests a full garbage collection every time a cell disappears.
            GC.Collect();
        }
    }
}
