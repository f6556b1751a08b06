/*
 * Contract that saves a video by path and creates a photo from a video path.
 */
namespace IXRIREX 
{
    public interface IPhotoAlbumService
    {
        void SaveVideo(string path);

        string SavePhoto(string videoPath, bool firstFrame = false, bool toAlbum = true);
    }
}
