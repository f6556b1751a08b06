/*
 * Contract for gallery files that loads images into an observable collection, downloads a file,
 * saves a stream and returns a string, or deletes a file by path.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO;
namespace IXRIREX
{
    public interface IGalleryImageService
    {
        Task<ObservableCollection<DummyAddPhotoModel>> GetGalleryImages();
        void DownloadFile(string path, string filename);
        string SaveFile(Stream stream, string filename);
        void DeleteFile(string filepath);
    }
}
