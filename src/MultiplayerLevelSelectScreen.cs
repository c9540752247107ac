/*
 * Runs a multiplayer round in three screens that pass state through StarterGame's PlayerActive
 * flags, loaded level and Paused flag. On the selection screen the primary player cycles arenas 1
 * to 5 and the other pads join or leave. StartGame needs at least two active players; it swaps to
 * the play screen, reloads the arena and removes the marble and spike of each empty slot. The play
 * screen steers all four marbles, shrinks the arena and ends the round once three slots report
 * dead. MultiplayerWinScreen advances CurrentLevel when A is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

// the XUL library
using XUL;

namespace MarbleArena
{
    public class MultiplayerLevelSelectScreen : ScreenBase
    {
        /// <summary>
        /// Four label strings bound to the XUL variables P0 to P3 in the constructor; nothing here
        /// writes their text.
        /// </summary>
        XUL.XULString[] P = new XUL.XULString[4];
        XULString VsLevel = new XULString();

        /// <summary>
        /// Static, so the last chosen arena is remembered; it wraps within 1 to
        /// LastMultiplayerLevel.
        /// </summary>
        static int MultiplayerLevel = 1;
        const int LastMultiplayerLevel = 5;

        public MultiplayerLevelSelectScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "VSSelectScreen.xml";
            var Game = StarterGame.GetGame();
            // Loads the chosen arena as a paused preview.
            Game.LoadLevel(MultiplayerLevel, true);

            for (int i = 0; i < 4; i++)
            {
                P[i] = new XULString();
                Game.XULBase.SetVariable("P" + i.ToString(), P[i]);
            }

            Game.Paused = true;
            Game.XULBase.SetVariable("VsLevel", VsLevel);
        }

        public override void Update(bool Paused)
        {
            var Game = StarterGame.GetGame();
            // The label reads Game.CurrentLevel rather than MultiplayerLevel.
            VsLevel.String = string.Format("<- Arena {0} ->",Game.CurrentLevel);

            var IsTrial = Game.XULBase.GetWidget("IsTrial");
            if (IsTrial != null) IsTrial.Visible = Guide.IsTrialMode;

            // Markers are refreshed every frame, even during a fade.
            for (int i = 0; i < 4; i++)
            {
                var Active = Game.PlayerActive[i];
                var Marker = Game.XULBase.GetWidget("Active" + i.ToString());
                if (Marker != null) Marker.Visible = Active;
                Marker = Game.XULBase.GetWidget("Inactive" + i.ToString());
                if (Marker != null) Marker.Visible = !Active;
            }

            // Input is ignored during a fade or while the guide is shown; the display refresh
            // above has already run.
            if (Game.IsFading || Guide.IsVisible) return;

            // The primary pad drives the whole screen; every other pad can only toggle its own
            // slot.
            for (int pi = 0; pi < 4; pi++)
            {
                if (pi == (int)StarterGame.PrimaryPlayer)
                {

                    // In trial mode, confirming opens the purchase flow instead of starting.
                    if (NewNext) { if (Guide.IsTrialMode) PurchaseScreen.TryPurchase(); else StartGame(); }

                    if (NewBack || NewB) { Game.FadeOut(new XULScreen.Operation(() => { StarterGame.GetGame().Audio.PlayMusic("TitleMusic"); Game.NextScreen(new TitleMenuScreen()); })); return; }


                    if (NewLeft)
                    {
                        MultiplayerLevel--;
                        // E.g. pressing left on arena 1 gives 0, which wraps to 5.
                        if (MultiplayerLevel < 1) MultiplayerLevel = LastMultiplayerLevel;

                        Game.LoadLevel(MultiplayerLevel, true);
                        // Reset LevelStarting and keep the preview paused after each reload.
                        Game.LevelStarting = 0;
                        Game.Audio.PlayCue("MenuClick");
                        Game.Paused = true;
                    }

                    if (NewRight)
                    {
                        MultiplayerLevel++;
                        if (MultiplayerLevel > LastMultiplayerLevel) MultiplayerLevel = 1;

                        Game.LoadLevel(MultiplayerLevel, true);
                        Game.LevelStarting = 0;
                        Game.Audio.PlayCue("MenuClick");
                        Game.Paused = true;
                    }
                }
                else
                {

                    // A joins and B leaves; the primary pad is handled above, so it can't leave.
                    if (Pad[pi].NewA)
                    {
                        Game.PlayerActive[pi] = true;
                        Game.Audio.PlayCue("MenuActivate");
                    }

                    if (Pad[pi].NewB)
                    {
                        Game.PlayerActive[pi] = false;
                        Game.Audio.PlayCue("MenuClick");
                    }
                }
            }
        }

        /// <summary>
        /// With fewer than two active players, the cue plays and nothing else happens.
        /// </summary>
        void StartGame()
        {
            var Game = StarterGame.GetGame();

            int ActivePlayers = 0;
            for (int i = 0; i < 4; i++) if (Game.PlayerActive[i]) ActivePlayers++;
            if (ActivePlayers < 2) { Game.Audio.PlayCue("MenuActivate"); return; }
            Game.Audio.PlayCue("MenuActivate");

            Game.FadeOut(new XULScreen.Operation(() =>
            {
                Game.ActiveScreen = new MultiplayerPlayScreen();
                Game.Tries = 0;
                // Loads the arena fresh after the screen swap, then removes the P and Spike
                // objects of each inactive slot.
                Game.LoadLevel(MultiplayerLevel, true);
                if (!Game.PlayerActive[0]) { Game.DestroyObject("P0"); Game.DestroyObject("Spike0"); }
                if (!Game.PlayerActive[1]) { Game.DestroyObject("P1"); Game.DestroyObject("Spike1"); }
                if (!Game.PlayerActive[2]) { Game.DestroyObject("P2"); Game.DestroyObject("Spike2"); }
                if (!Game.PlayerActive[3]) { Game.DestroyObject("P3"); Game.DestroyObject("Spike3"); }
                StarterGame.RespawnSound();
            }
            )
            );
        }

    }

    public class MultiplayerPlayScreen : ScreenBase
    {
        /// <summary>
        /// Frames counted since three slots reported dead.
        /// </summary>
        int GameOverCount = 0;
        bool[] IsDead = new bool[4];

        public MultiplayerPlayScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "BlankScreen.xml";
            StarterGame Game = StarterGame.GetGame();
            Game.LoseReason.String = "";
        }

        public override void Update(bool Paused)
        {

            var Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            // Gameplay stops while the scene editor is attached.
            if (Game.sceneInterface.Editor.EditorAttached) return;

            // Pad index i steers the object named P and i.
            Game.ControlObject(0, "P0");
            Game.ControlObject(1, "P1");
            Game.ControlObject(2, "P2");
            Game.ControlObject(3, "P3");

            // After 60 frames, each unpaused frame scales the arena by 0.9995.
            if (Game.Frame > 60 && !Game.Paused) Game.ScaleArena(0.9995f);

            if (NewBack) Game.FadeOut(new XULScreen.Operation(() => Game.ActiveScreen = new MultiplayerLevelSelectScreen()));

            int DeadCount = 0;
            for (int i = 0; i < 4; i++)
            {
                // All four slots are checked, whether active or not.
                IsDead[i] = Game.IsDead("P" + i.ToString(), false);
                if (IsDead[i]) DeadCount++;
            }

            int Winner = -1;
            if (DeadCount >= 3)
            {
                // E.g. the 61st frame after the end pauses and shows the result, and from the
                // 181st any pad's Next returns to selection.
                GameOverCount++;

                if (GameOverCount > 180)
                {
                    for (int i = 0; i < 4; i++) 
                        if (Pad[i].NewNext) Game.FadeOut(new XULScreen.Operation(() => Game.ActiveScreen = new MultiplayerLevelSelectScreen()));
                }

                if (GameOverCount > 60)
                {
                    // Winner is the highest index not dead; with all four dead it stays -1 and the
                    // result is a tie.
                    for (int i = 0; i < 4; i++) if (!IsDead[i]) Winner = i;
                    Game.Paused = true;
                    if (Winner == -1) Game.LevelNote.String = "Tie"; else Game.LevelNote.String = "Player " + (Winner + 1).ToString() + " wins!";
                }
            }
        }
    }

    /// <summary>
    /// Shows the win page paused; a new A press raises CurrentLevel and goes to the title menu when
    /// practicing, otherwise to that level, with the respawn sound only if LoadLevel returns true.
    /// </summary>
    public class MultiplayerWinScreen : GameScreen
    {
        public MultiplayerWinScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "WinScreen.xml";
            StarterGame.GetGame().Paused = true;
        }

        public override void Update(bool Paused)
        {
            var Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            // The nested checks accept only a new press of A.
            if (GamePadState.Buttons.A == ButtonState.Pressed)
            if (LastGamePad.Buttons.A == ButtonState.Released)
            {
                if (Game.IsPracticing)
                {
                    Game.FadeOut(new XULScreen.Operation(() => { Game.CurrentLevel++; Game.NextScreen(new TitleMenuScreen()); }));
                }
                else
                {
                    Game.FadeOut(new XULScreen.Operation(() =>
                    {
                        Game.CurrentLevel++;
                        Game.NextScreen(new GamePlayScreen());
                        if (StarterGame.GetGame().LoadLevel(Game.CurrentLevel, false)) StarterGame.RespawnSound();
                    })
                    );
                }

            }
        }

    }
}
