/*
 * Title screen. The constructor restarts the game at level 1 and queues the title page and music,
 * and each update polls all four pads directly. Y on any pad starts a purchase attempt for that
 * pad. A or Start makes that pad the primary player and fades to the title menu.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace MarbleArena
{
    public class TitleScreen : ScreenBase
    {
        public TitleScreen()
            : base()
        {
            Game.RestartGame(1);

            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "TitleScreen.xml";
            StarterGame.GetGame().Paused = false;
            StarterGame.GetGame().Audio.PlayMusic("TitleMusic");
            StarterGame.GetGame().Audio.UpdateVolumes();
        }

        public override void Update(bool Paused)
        {

            StarterGame Game = StarterGame.GetGame();

            XUL.XULWidget wid = Game.XULBase.GetWidget("IsTrial");
            if (wid != null)
            {
                wid.Visible = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            }

            if (Game.HasNoControl()) return;

            // These read held states, not new presses, so a held button acts again on each update
            // that reaches here.
            for (int i = 0; i < 4; i++)
            {
                GamePadState pad = GamePad.GetState((PlayerIndex)i);
                // PrimaryPlayer is set before each check, so TryPurchase works with the pad being
                // read.
                StarterGame.PrimaryPlayer = (PlayerIndex)i;

                // The Guide.IsVisible test stops repeated purchase calls from a held Y while the
                // guide is already open.
                if (pad.Buttons.Y == ButtonState.Pressed &&
                    !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                {
                    PurchaseScreen.TryPurchase();
                }

                if (pad.Buttons.A == ButtonState.Pressed ||
                    pad.Buttons.Start == ButtonState.Pressed)
                {
                    Game.Audio.PlayCue("MenuActivate");
                    StarterGame.PrimaryPlayer = (PlayerIndex)i;
                    Game.FadeOut(() =>
                        {
                            Game.ActiveScreen = new TitleMenuScreen();
                        });
                    return;
                }
            }

            base.Update();
        }
    }

}
