using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DebugComponents
{
    /// <summary>
    /// Displays the game's current framerate in the top left corner
    /// of the title safe area.
    /// </summary>
    public class FPSComponent : DrawableGameComponent
    {
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;

        /// <summary>
        /// frameRate shows the draw count of the last full second; frameCounter counts the current
        /// one.
        /// </summary>
        int frameRate;
        int frameCounter;
        TimeSpan elapsedTime = TimeSpan.Zero;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game">The Game object that this 
        /// component will be added to.</param>
        public FPSComponent(Game game) : base(game)
        {
            // we want to be on top of other game components that are drawing to clear
            // the screen, so we set a very high number to draw order
            this.DrawOrder = 10000;
            // A private ContentManager, so UnloadContent frees only this component's font.
            content = new ContentManager(game.Services);
        }

        /// <summary>
        /// Loads the font for the on-screen display.
        /// </summary>
        protected override void LoadContent()
        {
            // Set our content manager's root to our shared root content directory
            content.RootDirectory = "Content";
            // The font is shared with the XUL UI assets.
            spriteFont = content.Load<SpriteFont>("XUL/Font1");

            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Unloads resources used by this component.
        /// </summary>
        protected override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Updates the frame counter.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            // Subtracting one second instead of resetting keeps the leftover time, so the count
            // doesn't drift.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        /// <summary>
        /// Displays the frame counter.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Counting happens in Draw, so frames skipped by a fixed-step game loop aren't
            // counted.
            frameCounter++;
            string fps = string.Format("fps: {0}", frameRate);

            // draw bordering
            spriteBatch.Begin();
            // The black copy offset by one pixel gives a shadow that keeps the white text readable
            // on any background.
            spriteBatch.DrawString(spriteFont, fps, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left + 1, GraphicsDevice.Viewport.TitleSafeArea.Top + 1), Color.Black);
            spriteBatch.DrawString(spriteFont, fps, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left, GraphicsDevice.Viewport.TitleSafeArea.Top), Color.White);
            spriteBatch.End();
        }
    }
}
