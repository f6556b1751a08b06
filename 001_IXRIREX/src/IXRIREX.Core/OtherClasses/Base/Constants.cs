/*
 * Declares three plain enums numbered from zero in declaration order: IxrirexMixEventType lists
 * lifecycle, sleep/wake and user-action kinds, NowPlayingType lists where playback began, and
 * SearchPageType picks between two search modes.
 */
using Plugin.DownloadManager;
using System;
using TwinTechsFormsExample;
using Xamarin.Forms;

namespace IXRIREX
{
    public enum IxrirexMixEventType
    {
        Startup,
        Register,
        Login,
        Screen,
        Action,
        Comment,
        Like,
        Record,
        Forground,
        ForgroundPlaying,
        Background,
        BackgroundPlaying,
        ShowSurvey,
        SleepWhilePlaying,
        SleepWhilePausedOrStopped,
        WakeWhilePlaying,
        WakeWhilePausedOrStopped
    }

    public enum NowPlayingType
    {
        /// <summary>
        /// None is value zero, so an unset NowPlayingType field reads as None.
        /// </summary>
        None,
        Feed,
        Search,
        Playlist,
        Profile,
        Tag,
        Channel
    }

    public enum SearchPageType
    {
        GLOBAL,
        PROJECTBEATSELECTION
    }


}
