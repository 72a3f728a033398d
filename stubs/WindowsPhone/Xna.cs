// Stand-in for the XNA media library of the phone (Microsoft.Xna.Framework.Media): the phone's
// pictures are the files of one folder (Device.MediaLibraryFolder: PHONE_MEDIA_LIBRARY, else
// ./MediaLibrary). SavePicture writes a file there; GetPictureFromToken opens the picture of that
// name there.
using System;
using System.IO;
using Microsoft.Phone;

namespace Microsoft.Xna.Framework.Media
{
    public sealed partial class MediaLibrary : IDisposable
    {
        public Picture SavePicture(string name, Stream source)
        {
            string folder = Device.MediaLibraryFolder;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Path.GetFileName(name));
            using (FileStream f = new FileStream(path, FileMode.Create, FileAccess.Write))
                source.CopyTo(f);
            Device.Output.WriteLine("[media library] saved " + path);
            return new Picture(path);
        }

        /// <summary>The token the Pictures hub hands to the app is the picture's name here.</summary>
        public Picture GetPictureFromToken(string token)
        {
            string path = Path.Combine(Device.MediaLibraryFolder, Path.GetFileName(token));
            if (!File.Exists(path))
                throw new InvalidOperationException("No picture " + token + " in the media library " + Device.MediaLibraryFolder);
            return new Picture(path);
        }

        public void Dispose() { }
    }

    public sealed partial class Picture : IDisposable
    {
        private readonly string path;

        internal Picture(string path) { this.path = path; }

        public string Name { get { return Path.GetFileName(path); } }

        public Stream GetImage() { return new MemoryStream(File.ReadAllBytes(path)); }

        public void Dispose() { }
    }
}
