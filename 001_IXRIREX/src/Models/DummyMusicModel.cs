namespace IXRIREX
{
    /// <summary>
    /// An album in the project's music lists (the phone's music or the online library), shown by ProjectSelectMusicCell.
    /// </summary>
    public class DummyMusicModel : FeedItem
    {
        /// <summary>"Phone" for the phone's own music.</summary>
        public string AlbumType { get; set; }

        public void OnPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}
