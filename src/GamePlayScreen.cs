/*
 * Drives the in-level screen. It queues the play page, or a separate level-one page on level 1
 * outside practice, and clears any previous loss message. Each update asks the game to check win
 * conditions, lets Start toggle pause once the level has finished starting, and lets Y restart the
 * level.
 */
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class GamePlayScreen : GameScreen
    {
        public GamePlayScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "PlayScreen.xml";
            StarterGame Game = StarterGame.GetGame();
            Game.LoseReason.String = "";
            if (Game.CurrentLevel == 1 && !Game.IsPracticing)
            {
                StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "Level1Screen.xml";
            }
        }

        public override void Update(bool Paused)
        {
            StarterGame Game = StarterGame.GetGame();

            if (Game.HasNoControl()) return;

            Game.CheckWinConditions();

            // Pause only toggles once LevelStarting has reached zero; the Y restart below has no
            // such check.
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

            if (
                    (
                     GamePadState.Buttons.Y == ButtonState.Pressed &&
                      LastGamePad.Buttons.Y == ButtonState.Released
                    )
               )
            {
                Game.OnRestartLevel();
            }

        }

    }
}
