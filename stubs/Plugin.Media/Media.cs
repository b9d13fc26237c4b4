// Stand-in for the Xam.Plugin.Media camera plug-in (not served here): no camera runs, so a photo
// is a blank placeholder JPEG written to a new temporary file. Only the members the app calls.
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();
    }

    class Camera : IMedia
    {
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var path = Path.Combine(Path.GetTempPath(), $"{options.Name}_{Guid.NewGuid():N}.jpg");
            using (var blank = typeof(Camera).Assembly.GetManifestResourceStream("blank.jpg"))
            using (var file = File.Create(path))
            {
                await blank.CopyToAsync(file);
            }
            return new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize { Custom }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new stream over the photo's bytes each call, so it stays readable after the file is deleted.</summary>
        public Stream GetStream() => new MemoryStream(File.ReadAllBytes(Path));

        public void Dispose()
        {
        }
    }
}
