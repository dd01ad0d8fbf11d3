/*
 * Shows up to fifty album covers from the device music library as squares that start at the screen
 * centre with random speeds, tilt and drift under the accelerometer, and cast an offset shadow.
 * Each frame the game reads touch input, moves every album, sends albums that wandered too far
 * off-screen back the other way, and moves them to the bottom of the drawing order. Pressing a
 * cover plays that album's first song. The shared list `albums` sets draw order, so later entries
 * appear on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Devices.Sensors;

namespace AlbumShower
{
    public class AlbumShowerGame : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        private MediaLibrary library;

        private Song selectedSong;

        /// <summary>
        /// Latest accelerometer reading, written by the sensor event and read by every album's
        /// Update; it stays all zero until the first reading arrives.
        /// </summary>
        public Vector3 AccellState = Vector3.Zero;

        /// <summary>
        /// A fixed seed gives the same sequence of starting speeds and tilt factors on every run.
        /// </summary>
        public Random rand = new Random(1);

        private TouchCollection TouchState;
        private GamePadState PadState;

        private List<albumDetails> albums = new List<albumDetails>();
        /// <summary>
        /// Filled during one frame's album updates with albums that crossed an edge limit; an album
        /// can be added more than once in a frame.
        /// </summary>
        private List<albumDetails> bouncedAlbums = new List<albumDetails>();

        private const int LOAD_LIMIT = 50;

        /// <summary>
        /// Per-album state for one cover: its texture, float position and speed, the shadow, and
        /// the touch test that picks a song.
        /// </summary>
        private class albumDetails
        {
            public float XFriction = 0.999f;
            public float YFriction = 0.999f;
            public float StartSpeed = 7f;
            public float AccelAccellerationFactor = 0.05f;
            public float GamepadAccellerationFactor = 0.15f;

            public float Rotation = 0f;

            public Texture2D ArtworkTexture;
            public Rectangle DrawPos;
            private Rectangle shadowPos;
            private bool gotShadow = true;
            private Color shadowColor = new Color(0, 0, 0, 75);
            private int shadowFactor = 20;

            public float X;
            public float Y;
            public float XSpeed;
            public float YSpeed;
            public float AccelXMaxAccel;
            public float AccelYMaxAccel;
            public float GamepadXMaxAccel;
            public float GamepadYMaxAccel;

            private Album Album;
            private AlbumShowerGame parentGame;
            private Vector2 origin;
            private Rectangle tempRect;

            public albumDetails(Texture2D texture, Album album, AlbumShowerGame parent, float widthFactor)
            {
                ArtworkTexture = texture;
                Album = album;
                parentGame = parent;

                // Square size from viewport width: with a 480-wide viewport, 480 / 1.7 = 282.35,
                // and adding 0.5 then truncating gives 282.
                DrawPos = new Rectangle(0, 0,
                    (int)(parentGame.GraphicsDevice.Viewport.Width / widthFactor + 0.5f),
                    (int)(parentGame.GraphicsDevice.Viewport.Width / widthFactor + 0.5f));
                shadowPos = DrawPos;

                // Centres the cover; with a 480x800 viewport and side 282 this gives X = 99 and Y
                // = 259.
                X = (parentGame.GraphicsDevice.Viewport.Width - DrawPos.Width) / 2f;
                Y = (parentGame.GraphicsDevice.Viewport.Height - DrawPos.Height) / 2f;

                // NextDouble is in [0, 1), so the speed lies in (-7, 7]: r = 0 gives 7, r = 0.5
                // gives 0, and r near 1 gives nearly -7.
                XSpeed = (float)(StartSpeed - 2 * parentGame.rand.NextDouble() * StartSpeed);
                YSpeed = (float)(StartSpeed - 2 * parentGame.rand.NextDouble() * StartSpeed);
                // Each album gets its own tilt sensitivity in [0, 0.05), so covers respond to the
                // same tilt at different rates.
                AccelXMaxAccel = (float)(AccelAccellerationFactor * parentGame.rand.NextDouble());
                AccelYMaxAccel = (float)(AccelAccellerationFactor * parentGame.rand.NextDouble());
                GamepadXMaxAccel = (float)(GamepadAccellerationFactor * parentGame.rand.NextDouble());
                GamepadYMaxAccel = (float)(GamepadAccellerationFactor * parentGame.rand.NextDouble());

                // Draw adds this centre offset back to the destination rectangle, so the cover's
                // top-left corner stays at DrawPos while it turns about its centre.
                origin = new Vector2(DrawPos.Width / 2f, DrawPos.Height / 2f);
            }

            public void Draw()
            {
                if (gotShadow)
                {
                    tempRect = shadowPos;
                    tempRect.X += (int)origin.X;
                    tempRect.Y += (int)origin.Y;

                    parentGame.spriteBatch.Draw(ArtworkTexture, tempRect, null, shadowColor, Rotation, origin, SpriteEffects.None, 0f);
                }

                tempRect = DrawPos;
                tempRect.X += (int)origin.X;
                tempRect.Y += (int)origin.Y;

                parentGame.spriteBatch.Draw(ArtworkTexture, tempRect, null, Color.White, Rotation, origin, SpriteEffects.None, 0f);
            }

            public void Update()
            {
                // Y is subtracted because the sensor's Y axis points the opposite way to screen Y.
                XSpeed += AccelXMaxAccel * parentGame.AccellState.X;
                YSpeed -= AccelYMaxAccel * parentGame.AccellState.Y;

                X += XSpeed;
                Y += YSpeed;

                // Speed keeps 99.9% each frame, so drift slows gradually once tilt stops.
                XSpeed *= XFriction;
                YSpeed *= YFriction;

                DrawPos.X = (int)(X + 0.5f);
                DrawPos.Y = (int)(Y + 0.5f);

                // An all-zero reading, such as before the first sensor event, hides the shadow.
                if (parentGame.AccellState.X != 0 || parentGame.AccellState.Y != 0 || parentGame.AccellState.Z != 0)
                {
                    gotShadow = true;

                    // Shadow offset is 20 pixels per unit of reading: X = 0.5 gives (int)10.5 =
                    // 10, and X = -0.5 gives (int)-9.5 = -9 because the cast truncates toward
                    // zero.
                    int shadowX = (int)(shadowFactor * parentGame.AccellState.X + 0.5f);
                    int shadowY = (int)(shadowFactor * parentGame.AccellState.Y + 0.5f);
                    
                    shadowPos.X = DrawPos.X + shadowX;
                    shadowPos.Y = DrawPos.Y + shadowY;
                }
                else
                    gotShadow = false;

                // Covers may travel two sides' length beyond an edge before turning. With side 282
                // the left limit is X < -564 and the right limit is Right > 480 + 564 = 1044.
                // Setting the sign of the speed, rather than negating it, keeps an album from
                // flipping back and forth while it is still beyond the limit.
                if (X < -2 * DrawPos.Width)
                {
                    parentGame.bouncedAlbums.Add(this);

                    XSpeed = Math.Abs(XSpeed);
                }

                if (Y < -2 * DrawPos.Height)
                {
                    parentGame.bouncedAlbums.Add(this);

                    YSpeed = Math.Abs(YSpeed);
                }

                if (DrawPos.Right > parentGame.GraphicsDevice.Viewport.Width + 2 * DrawPos.Width)
                {
                    parentGame.bouncedAlbums.Add(this);

                    XSpeed = -Math.Abs(XSpeed);
                }

                if (DrawPos.Bottom > parentGame.GraphicsDevice.Viewport.Height + 2 * DrawPos.Height)
                {
                    parentGame.bouncedAlbums.Add(this);

                    YSpeed = -Math.Abs(YSpeed);
                }

                // Once one album has claimed the press this frame, later albums skip the touch
                // test.
                if (parentGame.selectedSong == null)
                {
                    tempRect = DrawPos;
                    tempRect.X += (int)origin.X;
                    tempRect.Y += (int)origin.Y;

                    foreach (TouchLocation touchState in parentGame.TouchState)
                    {
                        Point pos = new Point((int)touchState.Position.X, (int)touchState.Position.Y);

                        if (tempRect.Contains(pos))
                        {
                            // Only the first frame of a touch counts, so holding a finger down
                            // does not restart the song.
                            if (touchState.State == TouchLocationState.Pressed)
                            {
                                parentGame.selectedSong = Album.Songs[0];
                            }
                        }
                    }
                }
            }
        }

        public AlbumShowerGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;

            // 333333 ticks of 100 ns is about 33.3 ms, roughly 30 updates per second.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
        }

        protected override void Initialize()
        {
            Accelerometer acc = new Accelerometer();
            acc.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(acc_ReadingChanged);
            acc.Start();

            base.Initialize();
        }

        void acc_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            AccellState.X = (float)e.X;
            AccellState.Y = (float)e.Y;
            AccellState.Z = (float)e.Z;

        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            library = new MediaLibrary();

            // Albums without art are skipped and do not count toward LOAD_LIMIT.
            foreach (Album album in library.Albums)
            {
                if (album.HasArt)
                {
                    Texture2D artwork = Texture2D.FromStream(GraphicsDevice, album.GetAlbumArt());

                    albumDetails newAlbum = new albumDetails(artwork, album, this, 1.7f);

                    albums.Add(newAlbum);

                    if (albums.Count == LOAD_LIMIT)
                        break;
                }
            }

        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();

            TouchState = TouchPanel.GetState();
            PadState = GamePad.GetState(PlayerIndex.One);

            bouncedAlbums.Clear();
            // Cleared every frame, so a song plays only in the frame a cover is first pressed.
            selectedSong = null;

            // Runs from the top-most drawn album down, so the cover visible on top under a touch
            // is the one whose song is chosen.
            for (int i = albums.Count - 1; i >= 0; i--)
            {
                albumDetails album = albums[i];

                album.Update();
            }

            // Each bounced album moves to the front of the list and is drawn beneath the rest; a
            // duplicate entry just repeats the move and leaves it at the front.
            foreach (albumDetails album in bouncedAlbums)
            {
                albums.Remove(album);

                albums.Insert(0, album);
            }

            if (selectedSong != null)
            {
                if (MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Stop();
                }

                MediaPlayer.Play(selectedSong);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);

            spriteBatch.Begin();

            // List order is paint order, so later albums cover earlier ones, and each album's
            // shadow is drawn just before its own cover.
            foreach (albumDetails album in albums)
                album.Draw();

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
