/*
 * Base for input-driven screens. It keeps the primary pad's current and previous states, so
 * subclasses see a new press as pressed now and released before. UpdateControls must run before
 * Update for that comparison to hold.
 */
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class GameScreen
    {
        protected GamePadState LastGamePad = GamePad.GetState(StarterGame.PrimaryPlayer);
        protected GamePadState GamePadState = GamePad.GetState(StarterGame.PrimaryPlayer);

        public virtual void UpdateControls()
        {
            LastGamePad = GamePadState;
            GamePadState = GamePad.GetState(StarterGame.PrimaryPlayer);
        }

        public virtual void Update(bool Paused)
        {

        }
    }
}
