/*
 * Runs screen changes behind a full-screen fade. FadeOut starts darkening the screen and stores
 * callbacks, and UpdateFade, run on each update, loads any queued page and fires the stored
 * callbacks once the screen is dark. Setting QuePage swaps the XUL page and fades back in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XUL;

namespace MarbleArena
{
    public class XULScreen : Game
    {

        public delegate void Operation();

        Operation WhenComplete;
        Operation Preload;
        public bool IsFading = false;
        public bool AllowFadeIn = true;
        public string QuePage = "";
        public XULBase XULBase;
        public XULFadeComponent XULFadeComponent;

        protected override void Initialize()
        {
            XULFadeComponent = new XULFadeComponent(this);
            Components.Add(XULFadeComponent);
            // A draw order above other components, such as the frame counter's 10000, keeps the
            // overlay on top.
            XULFadeComponent.DrawOrder = 100000;
            base.Initialize();
        }

        protected void UpdateFade(GameTime gameTime)
        {
            if (QuePage != "")
            {
                XULBase.SendEvent(XULEvent.ExitScreen, "");

                XULBase.RootWidget.Clear();
                XULBase.WidgetNames.Clear();
                XULWidget Widget = XULBase.RootWidget.LoadFromXML(QuePage);
                if (Widget != null)
                {
                    // The page is forced to 1500 wide and centred on the root; with a root 1280
                    // wide, X becomes -110.
                    Widget.Size.X = 1500;
                    Widget.Position.X = -(Widget.Size.X - this.XULBase.RootWidget.Size.X) / 2;
                }
                QuePage = "";

                // A fade-in starts only when the screen is already dark.
                if (IsFadedOut() == true)
                {
                    XULFadeComponent.FadeIn();
                }

            }
            if (XULFadeComponent != null)
                IsFading = !XULFadeComponent.IsFadedIn();
            if (XULFadeComponent != null)
            {
                // Setting AllowFadeIn to false holds the callbacks until it is set back to true.
                if (XULFadeComponent.IsFadedOut() && AllowFadeIn == true)
                {
                    if (Preload != null)
                        Preload();
                    if (WhenComplete != null)
                        WhenComplete();
                    // Clearing both keeps them from running again on later updates while the
                    // screen stays dark.
                    Preload = null;
                    WhenComplete = null;
                }

            }
        }

        public bool IsFadedOut()
        {
            if (XULFadeComponent != null)
            {
                return XULFadeComponent.IsFadedOut();
            }
            return false;
        }
        public void FadeOut(Operation WhenComplete)
        {
            FadeOut(null, WhenComplete);
        }
        public void FadeOut(Operation Preload, Operation WhenComplete)
        {
            if (XULFadeComponent == null)
            {
                if (Preload != null)
                    Preload();
                if (WhenComplete != null)
                    WhenComplete();
                return;
            }

            XULFadeComponent.TotalFadeTime = 0.4f;
            XULFadeComponent.FadeOut();
            this.Preload = Preload;
            this.WhenComplete = WhenComplete;
            IsFading = true;
        }
    }
}
