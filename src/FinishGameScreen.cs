/*
 * Shown after the final level. The constructor queues the finish page, starts the end music,
 * clears the saved level and keeps the fewest tries needed to finish in the settings, then saves
 * them. Each update then waits for a fresh Start or Back press and fades back to the logo screen
 * with level 1 loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{
    public class FinishGameScreen : GameScreen
    {
        public FinishGameScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "FinishGameScreen.xml";
            StarterGame.GetGame().Audio.PlayMusic("EndGameMusic");
            StarterGame Game = StarterGame.GetGame();
            Game.Settings.SaveLevel = 0;
            // Only a lower count replaces the stored one, so CompletionRetries holds the best
            // finish. For example, with 5 stored and Tries at 3 it becomes 3, while Tries at 7
            // leaves it at 5.
            if (Game.Tries < Game.Settings.CompletionRetries)
            {
                Game.Settings.CompletionRetries = Game.Tries;
            }
            Game.Settings.SaveSettings();
        }

        public override void Update(bool Paused)
        {

            StarterGame Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            if (
                   (
                    GamePadState.Buttons.Start == ButtonState.Pressed &&
                     LastGamePad.Buttons.Start == ButtonState.Released
                   ) ||
                    (
                    GamePadState.Buttons.Back == ButtonState.Pressed &&
                     LastGamePad.Buttons.Back == ButtonState.Released
                   )
               )
            {
                Game.FadeOut(() =>
                    {
                        Game.NextScreen(new LogoScreen());
                        Game.LoadLevel(1, false);
                    });
                Game.XULFadeComponent.TotalFadeTime = 2.0f;
            }
        }
    }
}
