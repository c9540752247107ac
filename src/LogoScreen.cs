/*
 * Shows the logo page with its music and waits for the splash to finish. It then counts down 300
 * updates and fades to the title screen. Any of the four pads can skip the wait with A, Start, B
 * or Back, and the trial badge follows the trial state on every update, even without control.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Rendering;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace MarbleArena
{
    public class LogoScreen : SelectionScreen
    {
        int Count = 300;

        public LogoScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "LogoScreen.xml";
            StarterGame.GetGame().Paused = false;
            StarterGame.GetGame().Audio.PlayMusic("LogoMusic");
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
            if (!(SplashScreenGameComponent.DisplayComplete)) { return; }

            Count--;
            if (Count <= 0)
            {
                Game.FadeOut(() =>
                    {
                        Game.ActiveScreen = new TitleScreen();
                    });
            }

            for (int i = 0; i < 4; i++)
            {
                if (Pad[i].NewNext || Pad[i].NewB || Pad[i].NewBack)
                {
                    // Count is set to 0 after the check above, so the fade starts on the next
                    // update, when the decrement takes it below zero.
                    Count = 0;
                }
            }

            base.Update();
        }
    }
}
