using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace MarbleArena
{
    /// <summary>
    /// Draws a black overlay over the whole screen that fades in or out.
    /// </summary>
    public class XULFadeComponent : DrawableGameComponent
    {
        /// <summary>
        /// Fade timing uses wall-clock time, not GameTime, so it keeps moving while the game is
        /// paused or slowed.
        /// </summary>
        DateTime StartedFade;
        SpriteBatch SpriteBatch;
        float Transition = 0;
        bool IsFadingOut = false;
        bool FadingComplete = false;
        public float TotalFadeTime = 0.4f;
        Texture2D BlankTexture;
        bool HadFirstView = false;
        public XULFadeComponent(Game Game) : base(Game)
        {
        }

        /// <summary>
        /// Creates the sprite batch and the blank texture used for the overlay.
        /// </summary>
        public override void Initialize()
        {
            StartedFade = DateTime.Now;

            // Initialize the base game instance, and
            // get a reference to its graphics device.
            base.Initialize();

            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // Create the texture with a single pixel and
            // set its color data to white.
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            // A single white pixel tinted by the draw colour becomes the black overlay.
            byte[] b = new byte[4];
            b[0] = 255;
            b[1] = 255;
            b[2] = 255;
            b[3] = 255;

            BlankTexture.SetData<byte>(b);
        }


        public void FadeIn()
        {
            IsFadingOut = false;
            StartedFade = DateTime.Now;
            FadingComplete = false;
        }

        public void FadeOut()
        {
            IsFadingOut = true;
            StartedFade = DateTime.Now;
            FadingComplete = false;
        }
        public bool IsFadedIn()
        {
            if (IsFadingOut == true)
                return false;
            return FadingComplete;
        }
        public bool IsFadedOut()
        {
            if (IsFadingOut == false)
                return false;
            return FadingComplete;
        }


        public override void Draw(GameTime gameTime)
        {
            if (HadFirstView == false)
            {
                // The first fade is timed from the first draw, so the load time before it doesn't
                // eat the fade-in.
                StartedFade = DateTime.Now;
                HadFirstView = true;
            }

            // A rectangle that is the size of the window

            Rectangle Area = new Rectangle(0, 0, GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height);

            TimeSpan d = DateTime.Now - StartedFade;

            // Transition is the fraction of TotalFadeTime gone, e.g. 200 ms of 0.4 s gives 0.5.
            this.Transition = (float)d.TotalMilliseconds / (TotalFadeTime * 1000);
            if (Transition >= 1)
            {
                Transition = 1;
                FadingComplete = true;
            }
            if (IsFadingOut == false)
                Transition = 1.0f - Transition;


            SpriteBatch.Begin();
            SpriteBatch.Draw(BlankTexture, Area,
                new Color(0, 0, 0, Transition));
            SpriteBatch.End();

        }

    }
}
