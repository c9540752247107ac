/*
 * Shown when a level is lost. Outside practice it saves a retry count one above the current tries,
 * then shows the loss page after an optional delay of Count updates. From there, A fades back into
 * the same level with one more try counted, up to MaxTries. B leaves either to the practice menu
 * or to the title screen with the level reloaded.
 */
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class LoseScreen : GameScreen
    {
        int Count = 45;

        /// <summary>
        /// A Count of 0 queues the loss page at once; a positive Count delays it, so 45 queues it
        /// on the 45th update.
        /// </summary>
        public LoseScreen(int Count)
        {
            this.Count = Count;

            StarterGame Game = StarterGame.GetGame();
            if (!Game.IsPracticing)
            {
                // The saved value is one above Tries because the Tries++ for the retry only
                // happens later, when A is pressed.
                Game.Settings.SaveRetries = Game.Tries + 1;
                Game.Settings.SaveSettings();
            }

            if (Count == 0)
            {
                StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "LoseScreen.xml";
            }
        }

        public override void Update(bool Paused)
        {
            // The countdown runs ahead of the control check, so the page still appears while input
            // is blocked.
            if (Count > 0)
            {
                Count--;
                if (Count == 0)
                {
                    StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "LoseScreen.xml";
                }
            }

            StarterGame Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            if (
                   (
                    GamePadState.Buttons.A == ButtonState.Pressed &&
                     LastGamePad.Buttons.A == ButtonState.Released
                   )
               )
            {
                Game.FadeOut(() =>
                   {
                       Game.NextScreen(new GamePlayScreen());
                       Game.LoadLevel(Game.CurrentLevel, false);
                       if (Game.Tries < StarterGame.MaxTries)
                       {
                           Game.Tries++;
                       }
                       StarterGame.RespawnSound();

                   });
            }
            if (
                    (
                    GamePadState.Buttons.B == ButtonState.Pressed &&
                    LastGamePad.Buttons.B == ButtonState.Released)
               )
            {
                Game.FadeOut(() =>
                    {
                        if (Game.IsPracticing)
                        {
                            TitleMenuScreen Screen = new TitleMenuScreen();
                            Game.NextScreen(Screen);
                            Screen.SelectMenuItem("Practice");

                            Game.Audio.PlayMusic("TitleMusic");
                        }
                        else
                        {
                            Game.NextScreen(new TitleScreen());
                            Game.LoadLevel(Game.CurrentLevel, false);
                        }

                    });
            }
        }
    }
}
