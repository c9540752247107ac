/*
 * A selection screen whose Update(bool) only checks for control and returns, so it handles no
 * input itself; the menu logic lives in the inherited parameterless Update, which this override
 * does not call.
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
    public class PauseScreen : SelectionScreen
    {
        public override void Update(bool Paused)
        {
            StarterGame Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;
        }
    }

}
