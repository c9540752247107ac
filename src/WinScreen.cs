/*
 * Shown after a level is won. It pauses the game and, outside practice, saves the tries so far and
 * the next level number. A then moves on. In practice it advances the level and returns to the
 * practice menu; otherwise it advances, starts that level's music and loads the level into a new
 * play screen.
 */
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class WinScreen : GameScreen
    {
        public WinScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "WinScreen.xml";
            StarterGame.GetGame().Paused = true;

            StarterGame Game = StarterGame.GetGame();
            if (!Game.IsPracticing)
            {
                Game.Settings.SaveRetries = Game.Tries;
                // Stores the level after the one just won, so winning level 3 saves 4.
                Game.Settings.SaveLevel = Game.CurrentLevel + 1;
                Game.Settings.SaveSettings();
            }
        }

        public override void Update(bool Paused)
        {
            StarterGame Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            if (
                   (
                    GamePadState.Buttons.A == ButtonState.Pressed &&
                     LastGamePad.Buttons.A == ButtonState.Released
                   )
               )
            {
                if (Game.IsPracticing)
                {
                    Game.FadeOut(() =>
                        {
                            // Practice advances CurrentLevel too, though no level is loaded here.
                            ++Game.CurrentLevel;

                            TitleMenuScreen Screen = new TitleMenuScreen();
                            Game.NextScreen(Screen);
                            Screen.SelectMenuItem("Practice");

                            Game.Audio.PlayMusic("TitleMusic");
                        });
                }
                else
                {
                    Game.FadeOut(() =>
                        {
                            ++Game.CurrentLevel;
                            Game.PlayLevelMusic(Game.CurrentLevel);
                            Game.NextScreen(new GamePlayScreen());
                            // The respawn sound plays only when LoadLevel reports success.
                            if (Game.LoadLevel(Game.CurrentLevel, false))
                            {
                                StarterGame.RespawnSound();
                            }
                        });

                    if (Game.CurrentLevel == Game.LastLevelOfGame)
                    {
                        Game.XULFadeComponent.TotalFadeTime = 2.0f;
                    }
                }
            }
        }
    }
}
