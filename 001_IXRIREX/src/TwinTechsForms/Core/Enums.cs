/*
 * Holds shared declarations: two event-handler delegate types, small enums for toasts, login
 * providers, animation settings, tabs, player and recording state, player options and sources, and
 * sorting, plus a static class of string keys for user traits. Every enum here uses default
 * numbering from zero, so reordering members changes the stored or compared integer values.
 */
using System;
using System.IO;
using DLToolkit.Forms.Controls;
using Plugin.DownloadManager;
using Plugin.MediaManager.Abstractions;
using Xamarin.Forms;

namespace IXRIREX
{
    public delegate void AuthenticationCompleteEventHandler(object sender, AuthenticationCompleteEventArgs e);

    public delegate void PageChangeEventHandler(object sender, PageChangeEventArgs e);

    public enum ToastType
    {
        SUCCESS,
        ERROR,
        WARN
    }

    /// <summary>
    /// Covers the same three providers as ServiceType plus Local, but the numbers differ: Facebook
    /// is 1 here and 0 in ServiceType, so converting between the two through an int shifts the
    /// provider.
    /// </summary>
    public enum LoginType
    {
        Local,
        Facebook,
        Google,
        Twitter
    }

    public enum ServiceType
    {
        Facebook,
        Google,
        Twitter
    }

    /// <summary>
    /// Short is the only member and also the zero default.
    /// </summary>
    public enum AnimationDuration
    {
        Short
    }

    public enum AnimationSubtype
    {
        Default,
        FromLeft,
        FromRight,
        FromTop,
        FromBottom
    }

    public enum Pages
    {
        HOME, SEARCH, RECORDING, NOTIFICATION, PROFILE
    }

    /// <summary>
    /// Play is value zero, so an unset PlayerState field reads as Play rather than Stop.
    /// </summary>
    public enum PlayerState
    {
        Play,
        PlayStarted,
        Pause,
        Stop,
        Close,
        Finished,
        Progress
    }

    public enum RecordingView
    {
        MAINRECORDINGVIEW,
        LYRICSVIEW,
        ADDRECORDINGVIEW,
        CONTROLSVIEW
    }

    public enum PlayerOption
    {
        Stream,
        StreamAndSave
    }

    public enum PlayerSource
    {
        FEED,
        PROFILE,
        PLAYLIST,
        SEARCH
    }

    public enum VideoSourceType
    {
        LOCAL,
        REMOTE
    }

    public enum ProfileSortType
    {
        RECENT, AZ, SHUFFLE
    }

    /// <summary>
    /// These keys are const, so their values are compiled into each caller, and changing one
    /// requires rebuilding every assembly that uses it.
    /// </summary>
    public static class Traits
    {
        public const string Address = "address";
        public const string Age = "age";
        public const string Avatar = "avatar";
        public const string DateOfBirth = "dateOfBirth";
        public const string CreatedAt = "createdAt";
        public const string Description = "description";
        public const string Email = "email";
        public const string FirstName = "firstName";
        public const string Gender = "gender";
        public const string LastName = "lastName";
        public const string Name = "name";
        public const string Phone = "phone";
        public const string Website = "website";
        public const string GuestIdentifier = "X-Xamarin-Identify-Guest";
    }
}
