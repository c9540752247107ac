/*
 * Adds four per-pad readers to the primary-player reader it inherits, so screens can react to any
 * pad as well as the primary one. UpdateControls refreshes all four and then the inherited flags.
 * The empty virtual methods are hooks for subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace MarbleArena
{
    public class ScreenBase : PadUtil
    {
        protected StarterGame Game = StarterGame.GetGame();
        protected PadUtil[] Pad = new PadUtil[4];

        /// <summary>
        /// The primary index is read once here, so a later change to StarterGame.PrimaryPlayer does
        /// not move this screen's own flags.
        /// </summary>
        public ScreenBase() : base((int)StarterGame.PrimaryPlayer)
        {
            for (int i = 0; i < 4; i++)
            {
                Pad[i] = new PadUtil(i);
            }
        }

        public override void UpdateControls()
        {
            for (int i = 0; i < 4; i++)
            {
                Pad[i].UpdateControls();
            }
            base.UpdateControls();
        }

        public virtual void Update()
        {

        }

        public virtual void Draw()
        {

        }

        public virtual void PreviousScreen()
        {

        }

        public virtual void NextScreen()
        {

        }

        public virtual void AltScreen()
        {
        }
    }
}
