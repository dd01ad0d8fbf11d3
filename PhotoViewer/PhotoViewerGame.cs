using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace PhotoViewer
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class PhotoViewerGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D pictureTexture;
        MediaLibrary library;
        PictureCollection pics;
        /// <summary>
        /// Unseeded, so the first picture differs from run to run.
        /// </summary>
        Random rand = new Random();
        Rectangle pictureRectangle;

        public PhotoViewerGame()
        {
            pictureTexture = null; //null value before we load the texture
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            TargetElapsedTime = System.TimeSpan.FromTicks(333333); // 30 fps
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            //Our picture will just be the same size as the screen
            pictureRectangle = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            base.Initialize();
        }

        //Loads a random picture from picture collection
        private void randomPicture()
        {
            //First check we have at least one picture
            if (pics.Count > 0)
            {
                // Next(n) returns 0 to n - 1, so any picture may come up, including the one
                // already shown.
                Picture picture = pics[rand.Next(pics.Count)];
                // Builds a new texture on every call, even for the same picture.
                pictureTexture = Texture2D.FromStream(GraphicsDevice, picture.GetImage());
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //Accesses the pictures and saves in collection of pictures
            library = new MediaLibrary();
            pics = library.Pictures;
            // With no pictures this leaves pictureTexture null, and Draw shows only black.
            randomPicture(); //load texture from random pic
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //After reading controller state, immediately exit game if back is pressed
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            var touchCollection = TouchPanel.GetState();

            if (touchCollection.Count > 0)
            {
                // Only the first touch counts, and only on the frame it lands, so holding a finger
                // down does not cycle pictures every frame.
                if (touchCollection[0].State == TouchLocationState.Pressed)
                {
                    //If person touches the screen, we load a new photo
                    randomPicture();
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            //Turns Screen black
            GraphicsDevice.Clear(Color.Black);
            
            //Check if we have loaded a texture
            if (pictureTexture != null)
            {
                //Starts sprite batch and displays our picture, tinted red
                spriteBatch.Begin();
                // The tint multiplies each texel and keeps only red, so a white picture comes out
                // pure red.
                spriteBatch.Draw(pictureTexture, pictureRectangle, new Color(255, 0, 0, 10));
                spriteBatch.End();
            }
            
            base.Draw(gameTime);
        }
    }
}
