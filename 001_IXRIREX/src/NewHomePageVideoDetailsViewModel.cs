namespace IXRIREX
{
    /// <summary>
    /// The Home Songs tab (NewHomePageUserVideosPage): all songs, reloaded when one of them was changed elsewhere (changed).
    /// </summary>
    public class NewHomePageVideoDetailsViewModel : VideoDetailsViewModel
    {
        public static bool changed { get; set; }

        public NewHomePageVideoDetailsViewModel()
        {
            OnlyVideo = false;
        }

        /// <summary>
        /// Emptying Videos and clearing the flag before base.OnViewAppearing means the base class
        /// sees an empty list after an edit.
        /// </summary>
        public override void OnViewAppearing()
        {
            if (changed)
            {
                changed = false;
                Videos.Clear();
            }
            base.OnViewAppearing();
        }
    }
}
