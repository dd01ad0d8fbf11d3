/*
 * Runs AlbumShower and PhotoViewer end to end under xUnit, each test in a fresh temporary HOME
 * holding only the data files it copies there. GameTest owns that home and the standard input the
 * stub accelerometer reads, and both must be set before a game starts. Start and Frame each run
 * exactly one frame, so a test decides how many Updates pass. Taps are real mouse events from
 * xdotool, and private game state is read and written by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AlbumShower;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using PhotoViewer;
using Xunit;

// MonoGame keeps one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    // Starts a game as its Program does, in a HOME that holds only the media a test puts there.
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty directory.
        /// </summary>
        private readonly string home = Directory.CreateTempSubdirectory().FullName;

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            // The stub accelerometer takes Console.In when the game starts it, so this empty
            // reader, which ends at once with no reading, is in place unless a test replaces it
            // before Start.
            Console.SetIn(new StringReader(""));
        }

        public void Dispose()
        {
            // Stops any song a tap started, so the next test begins with MediaPlayer stopped.
            MediaPlayer.Stop();
            Directory.Delete(home, true);
        }

        protected void AddFile(string folder, string dataFile, string name = null)
        {
            Directory.CreateDirectory(Path.Combine(home, folder));
            // The optional name lets a second copy of one data file sit in the same folder, since
            // File.Copy will not overwrite.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", dataFile), Path.Combine(home, folder, name ?? dataFile));
        }

        protected static T Start<T>(T game) where T : Game
        {
            // TouchPanel is internal to each game's own assembly, so it is looked up by name
            // there. This does what Program.Main does before Run.
            game.GetType().Assembly.GetType("Microsoft.Xna.Framework.Input.Touch.TouchPanel")
                .GetProperty("EnableMouseTouchPoint").SetValue(null, true);
            game.IsFixedTimeStep = false; // one Update a frame
            // The first RunOneFrame also initializes the game and loads its content, so the albums
            // or picture exist when the test looks.
            game.RunOneFrame();
            return game;
        }

        // Holds the left mouse button down at (x, y) of the window for one frame, as a click does.
        protected static void Tap(Game game, int x, int y)
        {
            Rectangle window = game.Window.ClientBounds;
            // xdotool works in screen coordinates, so the window's position on screen is added to
            // the offsets.
            Frame(game, $"mousemove {window.X + x} {window.Y + y} mousedown 1");
            // The stub TouchPanel turns the held button into a Pressed touch in the first frame
            // and a Released one in the second.
            Frame(game, "mouseup 1");
        }

        // Sends the pointer events, then takes one turn of Game.Run: the window's events, then a frame.
        private static void Frame(Game game, string xdotool)
        {
            Process.Start("xdotool", xdotool).WaitForExit();
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            // Polling the window's events lets SDL take in the xdotool input before the frame
            // reads the mouse.
            platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(platform, null);
            game.RunOneFrame();
        }

        protected static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        protected static void Set(object target, string field, object value)
        {
            // Unlike Get, this finds only public fields, so X, Y and the speeds must be public on
            // the album.
            target.GetType().GetField(field).SetValue(target, value);
        }
    }

    public class AlbumShowerTests : GameTest
    {
        private void AddAlbum(string name, bool art)
        {
            AddFile("Music/" + name, "short.ogg");
            if (art)
                AddFile("Music/" + name, "white.png");
        }

        private static IList Albums(AlbumShowerGame game)
        {
            return (IList)Get(game, "albums");
        }

        [Fact]
        public void LoadsAtMostFiftyAlbumsWithArtAtTheCentre()
        {
            // There are 52 folders in all, one without art and 51 with it. The game keeps 50, each
            // with X from 92 to 106.
            AddAlbum("00", art: false);
            for (int i = 1; i <= 51; i++)
                AddAlbum(i.ToString("00"), art: true);

            using AlbumShowerGame game = Start(new AlbumShowerGame());

            Assert.Equal(50, Albums(game).Count);
            Assert.All(Albums(game).Cast<object>(), album => Assert.InRange((float)Get(album, "X"), 99 - 7, 99 + 7));
        }

        [Fact]
        public void TiltOnStandardInputSteersAlbumsAndCastsShadows()
        {
            AddAlbum("a", art: true);
            Console.SetIn(new StringReader("0.5 -0.3 -0.8\n"));

            using AlbumShowerGame game = Start(new AlbumShowerGame());
            // The reading arrives on another thread, so this waits up to five seconds for it. On
            // time-out, the assertion below fails.
            SpinWait.SpinUntil(() => game.AccellState != Vector3.Zero, 5000);
            Assert.Equal(new Vector3(0.5f, -0.3f, -0.8f), game.AccellState);

            object album = Albums(game)[0];
            float xSpeed = (float)Get(album, "XSpeed"), ySpeed = (float)Get(album, "YSpeed");
            game.RunOneFrame();

            // One frame adds tilt times maximum acceleration, then keeps 0.999: for example, a
            // speed of 2 with a maximum of 1 gives (2 + 0.5) × 0.999 = 2.4975. The y reading of
            // -0.3 enters as +0.3.
            Assert.Equal((xSpeed + (float)Get(album, "AccelXMaxAccel") * 0.5f) * 0.999f, (float)Get(album, "XSpeed"), 5);
            Assert.Equal((ySpeed + (float)Get(album, "AccelYMaxAccel") * 0.3f) * 0.999f, (float)Get(album, "YSpeed"), 5);
            Rectangle drawPos = (Rectangle)Get(album, "DrawPos");
            Assert.True((bool)Get(album, "gotShadow"));
            Assert.Equal(new Point(drawPos.X + 10, drawPos.Y - 5), ((Rectangle)Get(album, "shadowPos")).Location);
        }

        [Fact]
        public void TapOnTopmostAlbumPlaysItsFirstSong()
        {
            AddAlbum("a", art: true);
            AddAlbum("b", art: true);
            AddFile("Music/b", "short.ogg", "z.ogg");
            using AlbumShowerGame game = Start(new AlbumShowerGame());

            // The window's corner holds no album, so nothing plays.
            Tap(game, 5, 5);
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);

            object top = Albums(game)[1];
            Rectangle drawPos = (Rectangle)Get(top, "DrawPos");
            Tap(game, drawPos.X + drawPos.Width, drawPos.Y + drawPos.Height);

            object album = Get(top, "Album");
            // short.ogg sorts before z.ogg. Assert.Same holds because the stub Album builds its
            // song list once and keeps it.
            Song first = ((IList<Song>)album.GetType().GetProperty("Songs").GetValue(album))[0];
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Same(first, MediaPlayer.Queue.ActiveSong);
        }

        [Fact]
        public void AlbumTwoSizesOffScreenTurnsBackUnderTheOthers()
        {
            AddAlbum("a", art: true);
            AddAlbum("b", art: true);
            using AlbumShowerGame game = Start(new AlbumShowerGame());
            IList albums = Albums(game);

            // past the left, right, top and bottom edge: the speed that must turn, and its new sign
            foreach (var (x, y, speed, sign) in new[] {
                (-600f, 300f, "XSpeed", 1), (1100f, 300f, "XSpeed", -1), (100f, -600f, "YSpeed", 1), (100f, 1400f, "YSpeed", -1) })
            {
                // Once the last album moves to the front, the other one becomes last, so the four
                // rounds alternate between the two albums.
                object top = albums[albums.Count - 1];
                Set(top, "X", x);
                Set(top, "Y", y);
                // The speed points further off screen, for example -3 past the left edge, and must
                // turn positive.
                Set(top, speed, -sign * 3f);
                game.RunOneFrame();

                Assert.Same(top, albums[0]);
                Assert.Equal(sign, Math.Sign((float)Get(top, speed)));
                Set(top, "X", 99f);
                Set(top, "Y", 259f);
            }
        }
    }

    public class PhotoViewerTests : GameTest
    {
        private static Color[] Screen(PhotoViewerGame game)
        {
            // Draw is protected, so it is invoked by reflection. The back buffer then holds this
            // frame.
            typeof(PhotoViewerGame).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game, new object[] { new GameTime() });
            Color[] pixels = new Color[game.GraphicsDevice.Viewport.Width * game.GraphicsDevice.Viewport.Height];
            game.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        [Fact]
        public void ShowsAPictureTintedAcrossTheWindowAndAnotherOnTap()
        {
            AddFile("Pictures", "white.png");
            using PhotoViewerGame game = Start(new PhotoViewerGame());

            object shown = Get(game, "pictureTexture");
            Assert.NotNull(shown);
            // A single distinct colour means every pixel is red: the white picture, tinted, covers
            // the whole window.
            Assert.Equal(new[] { Color.Red }, Screen(game).Distinct());

            Tap(game, 10, 10);
            // Even with only one picture, a tap loads a new texture object.
            Assert.NotSame(shown, Get(game, "pictureTexture"));
        }

        [Fact]
        public void StaysBlackWithoutPictures()
        {
            using PhotoViewerGame game = Start(new PhotoViewerGame());
            Tap(game, 10, 10);

            Assert.Null(Get(game, "pictureTexture"));
            Assert.Equal(new[] { Color.Black }, Screen(game).Distinct());
        }
    }
}
