/*
 * Contract for the app's server client, covering users and login, media and feeds, playlists,
 * follows, comments, likes, search, tags, channels, uploads, projects, songs and notifications.
 * Every member except ClearCookies returns a Task, usually of a model object or an
 * ObservableCollection of models. Save, Get and Delete calls take a model and return a model of
 * the same type. Most list calls page with limit and skip, which default to -1 and 0.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TwinTechsFormsExample;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace IXRIREX
{
    public interface IIxrirexRestClient
    {
        #region "Users"
        /// <summary>
        /// This is the only synchronous member; every other call returns a Task that callers must
        /// await.
        /// </summary>
        void ClearCookies();
        Task<bool> UserLimitReached();
        Task<User> Register(User user);
        /// <summary>
        /// Username and password default to null, so a call that passes only a LoginType compiles;
        /// the contract does not say which types require them.
        /// </summary>
        Task<bool> Login(LoginType type, string username = null, string password = null);
        Task<bool> CreateOrLoginUser();
        Task<bool> Logout();
        Task<User> SaveUser(User user);

        Task<bool> NickNameInUse(string nickname);

        Task<Media> SaveMedia(Media media);
        Task<Media> GetMedia(Media media);

        /// <summary>
        /// Optional-argument defaults are compiled into each call site, so changing one here has no
        /// effect on a caller until that caller is rebuilt.
        /// </summary>
        Task<ObservableCollection<FeedItem>> GetFeedItems(long limit = -1, long skip = 0, Playlist playlist = null);

        Task<Playlist> SavePlaylist(Playlist playlist);
        Task<Playlist> GetPlaylist(Playlist playlist);
        Task<Playlist> DeletePlaylist(Playlist playlist);
        Task<ObservableCollection<Playlist>> GetPlaylists(string userId);

        Task<Follow> SaveFollow(Follow follow);
        Task<Follow> GetFollow(Follow follow);
        Task<ObservableCollection<Follow>> GetFollowers(string userId);
        Task<ObservableCollection<Follow>> GetFollowing(string userId);

        Task<Comment> SaveComment(Comment comment);
        Task<Comment> GetComment(Comment comment);
        Task<Comment> DeleteComment(Comment comment);
        Task<ObservableCollection<Comment>> GetComments(string mediaId, long limit = -1, long skip = 0);

        Task<Like> SaveLike(Like like);
        Task<Like> GetLike(Like like);
        Task<Like> DeleteLike(Like like);
        Task<ObservableCollection<Like>> GetLikesByMedia(string mediaId);
        /// <summary>
        /// Returns a single Like, not a numeric type.
        /// </summary>
        Task<Like> GetLikesCountByMedia(string mediaId);
        Task<ObservableCollection<Like>> GetLikesByUser(string userId);

        /// <summary>
        /// The four search calls take an int limit that defaults to 5, unlike the long limits
        /// elsewhere that default to -1.
        /// </summary>
        Task<ObservableCollection<Media>> GetSearchResults(string criteria, int limit = 5);
        Task<ObservableCollection<Tag>> GetTagSearchResults(string criteria, int limit = 5);
        Task<ObservableCollection<User>> GetUsersSearchResults(string criteria, int limit = 5);
        Task<ObservableCollection<Channel>> GetChannelSearchResults(string criteria, int limit = 5);

        Task<ObservableCollection<Media>> WhatsHot();

        Task<User> GetUser(string Id);
        Task<User> GetUserMeta(string Id);

        Task<ObservableCollection<FeedItem>> GetMediaByUser(string Id, long limit = -1, long skip = 0);

        #endregion

        // Genres for representing styles of music
        Task<ObservableCollection<Genre>> GetGenres();

        /// <summary>
        /// Defaults to a limit of 8 and a span of 1 day.
        /// </summary>
        Task<ObservableCollection<Tag>> GetTags(int limit = 8, int days = 1);
        Task<ObservableCollection<Tag>> GetRandomTags();

        Task<ObservableCollection<User>> GetUsers();
        Task<ObservableCollection<Media>> GetRandomMedia(long rnd = 0);
        Task<ObservableCollection<FeedItem>> GetMediaByTag(string tag, long limit = -1, long skip = 0);

        // Upload a media file
        Task<MediaImage> UploadImage(MediaFile file);
        Task<MediaStream> UploadMedia(MediaFile file);
        Task<IxrirexFile> UploadFile(string filepath);

        Task<ObservableCollection<Channel>> GetChannels();
        /// <summary>
        /// Here skip is an int while limit stays long, unlike the other paged calls that take a
        /// long skip; an int argument converts implicitly to long, but a long does not convert to
        /// int.
        /// </summary>
        Task<ObservableCollection<FeedItem>> GetMediaByChannel(string channel, long limit = -1, int skip = 0);

        Task<bool> SendSingleDownloadLink(string id, string title, string username, string email);

        Task<bool> ReportMedia(string id);
        Task<bool> BlockUser(string id);
        Task<string> GetAbsoluteUrl(string url);

        Task<ObservableCollection<FeedbackQuestion>> GetFeedbackQuestions();
        Task<Feedback> SaveFeedback(Feedback feedback);

        Task<DeviceRegistration> SaveDeviceRegistration(DeviceRegistration device);
        Task<DeviceRegistration> GetDeviceRegistration(DeviceRegistration device);

        Task<ImageSource> GetImageSource(string url, string defaultImage);
        Task<string> SendCode(string phone);

        Task<PlayEvent> Played(PlayEvent play);

        Task<ObservableCollection<Update>> GetUpdates(string version);

        Task<ObservableCollection<FeedItem>> GetHotBeats(long limit = -1, long skip = 0);
        Task<ObservableCollection<User>> GetTopProducers(long limit = -1, long skip = 0);

        Task<string> GetSoundFile(FeedItem item);

        Task<Project> SaveProject(Project project);
        Task<Project> GetProject(Project project);
        Task<ObservableCollection<Project>> GetProjects(string userId, long limit = -1, long skip = 0);
        Task<Project> DeleteProject(Project project);
        Task<ProjectPart> SaveProjectPart(ProjectPart project);
        Task<ProjectPart> GetProjectPart(ProjectPart project);
        /// <summary>
        /// Needs both a project id and a user id, whereas GetProjects takes only the user id.
        /// </summary>
        Task<ObservableCollection<ProjectPart>> GetProjectParts(string projectId, string userId);
        Task<ProjectPart> DeleteProjectPart(ProjectPart project);

        Task<IxrirexFile> FileDuplicateCheck(string filename);

        /// <summary>
        /// Unlike the four filtered variants below, this call has no privateSongs flag; every flag
        /// defaults to false.
        /// </summary>
        Task<ObservableCollection<Song>> GetSongs(long limit = -1, long skip = 0, bool onlyVideo = false, bool onlyVocal = false);
        Task<ObservableCollection<Song>> GetSongsByTag(string tag, long limit = -1, long skip = 0, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false);
        Task<ObservableCollection<Song>> GetSongsByChannel(string channel, long limit = -1, long skip = 0, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false);
        Task<ObservableCollection<Song>> GetSongsByMedia(string mediaId, long limit = -1, long skip = 0, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false);
        Task<ObservableCollection<Song>> GetSongsByUser(string createdBy, long limit = -1, long skip = 0, bool onlyVideo = false, bool onlyVocal = false, bool privateSongs = false);


        /// <summary>
        /// Paged with the same limit -1 and skip 0 defaults as the feed calls.
        /// </summary>
        Task<ObservableCollection<Notification>> GetNotifications(long limit = -1, long skip = 0);
        Task<Notification> SaveNotification(Notification notification);
    }
}
