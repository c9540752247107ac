/*
 * After a win, freezes the level timer and waits 60 unpaused updates, still allowing pause and win
 * checks, then switches to the win screen.
 */
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class WaitForWinScreen : GameScreen
    {
        private int TimeOut = 60;

        public WaitForWinScreen()
        {
            StarterGame.GetGame().FreezeTimer = true;
        }

        public override void Update(bool Paused)
        {
            StarterGame Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            // Same pause rule as during play: Start only toggles once the level has finished
            // starting.
            if (Game.LevelStarting == 0)
            {
                if (
                       (
                        GamePadState.Buttons.Start == ButtonState.Pressed &&
                         LastGamePad.Buttons.Start == ButtonState.Released
                       )
                   )
                {
                    Game.Paused = !Game.Paused;
                }
            }

            // The wait holds while the game is paused.
            if (TimeOut > 0 && !Game.Paused)
            {
                TimeOut--;

                if (TimeOut == 0)
                {
                    StarterGame.GetGame().ActiveScreen = new WinScreen();
                    // Returning here skips the win check on the update that leaves.
                    return;
                }
            }

            Game.CheckWinConditions();
        }
    }
}
