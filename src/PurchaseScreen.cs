/*
 * Trial upsell screen. It keeps the game paused, labels the two choices, and on each update
 * rechecks whether the primary player can buy, switching the first label between Purchase and Sign
 * In. A opens the marketplace or the sign-in guide. B resumes play, or leaves for the title screen
 * once the player is at or past the last demo level. When the game is no longer in trial mode, it
 * returns straight to gameplay.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace MarbleArena
{

    public class PurchaseScreen : GameScreen
    {
        /// <summary>
        /// Levels at or above this value count as past the demo. At level 14, for example, Continue
        /// becomes Quit and B leaves instead of resuming.
        /// </summary>
        int LastDemoLevel = 14;

        public PurchaseScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "PurchaseScreen.xml";
            StarterGame Game = StarterGame.GetGame();

            Game.TrialPurchase.String = "Purchase";
            Game.TrialCancel.String = "Continue";

            if (Game.CurrentLevel >= LastDemoLevel)
            {
                Game.TrialCancel.String = "Quit";
            }

            Game.IgnorePurchaseScreen = true;
        }

        /// <summary>
        /// True only when a gamer is signed in at the primary player's slot and may buy content;
        /// any exception from the gamer services also yields false.
        /// </summary>
        public static bool CanPurchase()
        {
            try
            {
                if (Gamer.SignedInGamers[StarterGame.PrimaryPlayer] != null &&
                    Gamer.SignedInGamers[StarterGame.PrimaryPlayer].Privileges.AllowPurchaseContent)                
                {
                    return true;
                }

                return false;
            }
            catch { return false; }
        }

        public static void TryPurchase()
        {
            try
            {
                if (CanPurchase())
                {
                    Guide.ShowMarketplace(StarterGame.PrimaryPlayer);
                }
                else
                {
                    // Without buying rights the sign-in guide is shown instead, with one pane and
                    // offline accounts allowed.
                    Guide.ShowSignIn(1, false);
                }
            }
            catch(Exception Message)
            {
                // A failure is shown in the purchase label itself rather than thrown.
                StarterGame.GetGame().TrialPurchase.String = Message.ToString();
            }
        }

        public override void Update(bool Paused)
        {
            StarterGame Game = StarterGame.GetGame();
            Game.Paused = true;

            try
            {
                if (CanPurchase())
                {
                    Game.LoseReason.String = "";
                    Game.TrialPurchase.String = "Purchase";
                }
                else
                {
                    Game.LoseReason.String = "Sign in with an account that can purchase.";
                    Game.TrialPurchase.String = "Sign In";
                }
            }
            catch {}

            // Once bought, the screen hands back to gameplay on the same update, before any button
            // is read.
            if (!Guide.IsTrialMode)
            {
                Game.ActiveScreen = new GamePlayScreen();
                Game.Paused = false;
                return;
            }

            if (
                           (
                            GamePadState.Buttons.A == ButtonState.Pressed &&
                             LastGamePad.Buttons.A == ButtonState.Released
                           )
                       )
            {
                TryPurchase();
            }

            if (
                   (
                    GamePadState.Buttons.B == ButtonState.Pressed &&
                    LastGamePad.Buttons.B == ButtonState.Released
                   )
               )
            {
                if (Game.CurrentLevel >= LastDemoLevel)
                {
                    Game.FadeOut(() =>
                    {
                        Game.NextScreen(new TitleScreen());
                        Game.LoadLevel(Game.CurrentLevel, false);
                    });
                    return;
                }

                Game.ActiveScreen = new GamePlayScreen();
                Game.Paused = false;
            }
        }
    }
}
