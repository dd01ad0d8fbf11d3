// Stand-in for the phone's media library, which no package serves on a desktop: it reads this machine's own.
// Albums are the folders of the user's Music folder that hold .ogg songs, their art the folder's first .png or .jpg;
// pictures are the .png and .jpg files of the user's Pictures folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Media
{
    internal class MediaLibrary
    {
        public AlbumCollection Albums { get; } = new AlbumCollection();
        public PictureCollection Pictures { get; } = new PictureCollection();

        internal static IEnumerable<string> Files(string folder, params string[] extensions)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(folder)
                .Where(file => extensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => file, StringComparer.Ordinal);
        }
    }

    internal class AlbumCollection : List<Album>
    {
        public AlbumCollection()
        {
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (Directory.Exists(music))
                AddRange(Directory.GetDirectories(music).OrderBy(folder => folder, StringComparer.Ordinal)
                    .Where(folder => MediaLibrary.Files(folder, ".ogg").Any())
                    .Select(folder => new Album(folder)));
        }
    }

    internal class Album
    {
        private readonly string folder;
        private readonly string art;
        private List<Song> songs;

        public Album(string folder)
        {
            this.folder = folder;
            art = MediaLibrary.Files(folder, ".png", ".jpg").FirstOrDefault();
        }

        public bool HasArt => art != null;

        public Stream GetAlbumArt() => File.OpenRead(art);

        public List<Song> Songs => songs ??= MediaLibrary.Files(folder, ".ogg")
            .Select(file => Song.FromUri(Path.GetFileNameWithoutExtension(file), new Uri(file))).ToList();
    }

    internal class PictureCollection : List<Picture>
    {
        public PictureCollection()
        {
            AddRange(MediaLibrary.Files(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), ".png", ".jpg")
                .Select(file => new Picture(file)));
        }
    }

    internal class Picture
    {
        private readonly string file;

        public Picture(string file)
        {
            this.file = file;
        }

        public Stream GetImage() => File.OpenRead(file);
    }
}
