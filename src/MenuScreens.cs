/*
 * Builds the title menu, the options menu and an info screen. Each menu item pairs a label, given
 * as text or a lambda that is re-read, with actions, and most actions wrap the screen switch in
 * Game.FadeOut so it happens after the fade. TitleMenuScreen loads level 1 paused as a backdrop
 * and starts play in one of four ways: from the save, as a new game, as practice or as
 * multiplayer. It reads and updates the saved level and retry count in Game.Settings. While its
 * PopUp field is set, the pop-up takes over control and update calls.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

// the XUL library
using XUL;

namespace MarbleArena
{
    /// 
    /// The title menu
    /// 
    public class TitleMenuScreen : SelectionScreen
    {
        /// <summary>
        /// While non-null, the pop-up gets control and update calls instead of the menu; its cancel
        /// action sets this back to null and hides the "PopUp" widget.
        /// </summary>
        PopUp PopUp = null;

        /// <summary>
        /// Static, so the chosen practice level survives leaving and re-creating the title menu;
        /// the step handlers below move it only within 1 and the lower of HighestLevel and
        /// LastLevelOfGame.
        /// </summary>
        public static int PracticeLevel = 1;


        /// <summary>
        /// Hint text appended to the practice label; every left or right press clears it first.
        /// </summary>
        public string PracticeComment = "";

        public TitleMenuScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "TitleMenuScreen.xml";
            // Loads level 1 paused to sit behind the menu.
            Game.LoadLevel(1, false);
            Game.Paused = true;

            ExitOperation = new SelectionScreen.Operation(() =>
            {
                Game.FadeOut(new XULScreen.Operation(()=>{ Game.ActiveScreen = new TitleScreen(); }));
            }
            );

            // Continuing bumps and saves SaveRetries at once, while StartGame applies its copy
            // after the fade; e.g. SaveLevel 4, SaveRetries 2 starts level 4 with Tries 2 and
            // stores 3.
            if (Game.Settings.SaveLevel > 0)
                AddMenuItem("Continue Game: Level " + Game.Settings.SaveLevel, () =>
                    {
                        Game.CurrentLevel = Game.Settings.SaveLevel;
                        Game.IsPracticing = false;
                        Game.IsMultiplayer = false;
                        StartGame(Game.Settings.SaveLevel, Game.Settings.SaveRetries);
                        
                        Game.Settings.SaveRetries++;
                        Game.Settings.SaveSettings();
                    }
                );

            AddMenuItem("New Game", () =>
                {
                    // Asks for confirmation only when saved progress past level 1 would be lost;
                    // confirming starts from StartingLevel and clears SaveLevel, and cancelling
                    // hides the pop-up.
                    if (Game.Settings.SaveLevel > 1)
                    {
                        PopUp = new PopUp(() => { Game.IsPracticing = false; StartGame(); Game.Audio.PlayCue("MenuActivate"); Game.Settings.SaveLevel = 0; },
                            () => { PopUp = null; var PopUpWidget = Game.XULBase.GetWidget("PopUp"); if (PopUpWidget != null) PopUpWidget.Visible = false; }
                                 );
                        var PopUpWidget = Game.XULBase.GetWidget("PopUp"); if (PopUpWidget != null) PopUpWidget.Visible = true;
                    }
                    else { Game.IsPracticing = false; StartGame(); }
                }
                );

            // Whenever this label is read outside trial mode, it replaces the screen with a fresh
            // title menu, so the Purchase item vanishes after buying.
            if (Guide.IsTrialMode)
                AddMenuItem(() => { if (!Guide.IsTrialMode) Game.ActiveScreen = new TitleMenuScreen();  return "Purchase"; }, () => PurchaseScreen.TryPurchase());

            AddMenuItem("Mutiplayer VS.", ()=>{   Game.IsPracticing = false;  StartMultiplayer();  });
 
            // Label, step down, step up and start handlers; the step handlers play the click cue
            // only when something changes or the hint is set.
            AddMenuItem(() => "Practice Level: " + PracticeLevel+" "+PracticeComment,

                   ()=>
                {
                    PracticeComment = "";
                    if (PracticeLevel > 1)
                    {
                        PracticeLevel--;
                        Game.Audio.PlayCue("MenuClick");
                    }
                }, 

                ()=>
                {
                    PracticeComment = "";
                    // E.g. HighestLevel 3, LastLevelOfGame 10 and level 3 show the hint without
                    // stepping; on the last level of the game neither branch runs.
                    if (PracticeLevel == Game.Settings.HighestLevel && PracticeLevel != Game.LastLevelOfGame)
                    {
                        PracticeComment = "(Complete more levels)";
                        Game.Audio.PlayCue("MenuClick");
                    }
                    if (PracticeLevel < Game.Settings.HighestLevel && PracticeLevel < Game.LastLevelOfGame)
                    {
                        PracticeLevel++;
                        Game.Audio.PlayCue("MenuClick");
                    }
                }, 

                () => Game.FadeOut(new XULScreen.Operation(() =>
                {
                    // Practice bypasses StartGame, so Tries and the saved level are left as they
                    // are.
                    Game.IsPracticing = true;
                    Game.LoadLevel(PracticeLevel, false);
                    Game.ActiveScreen = new GamePlayScreen();
                    Game.PlayLevelMusic(PracticeLevel);
                }))

                );

            AddMenuItem("Options", () => Game.FadeOut(new XULScreen.Operation(() => Game.ActiveScreen = new OptionScreen())));

            AddMenuItem("Elsalio Games", () => Game.FadeOut(new XULScreen.Operation(() => Game.ActiveScreen = new ElsalioGamesScreen())));

            AddMenuItem("Exit to Dashboard", () => Game.Exit());

        }

        /// <summary>
        /// Selects the first item whose current label contains the text; when none match,
        /// MenuSelection stays unchanged.
        /// </summary>
        public void SelectMenuItem(string PartialName)
        {
            int i = 0;
            foreach (MenuItem m in MenuItems)
                if (m.GetString().Contains(PartialName))
                {
                    MenuSelection = i; return;
                }
                else i++;
        }

        public void StartGame()
        {
            StartGame(Game.StartingLevel, 0);
        }

        /// <summary>
        /// Music starts at once, while the screen swap, restart and retry count wait for the fade;
        /// Tries is set after RestartGame, so it overrides whatever the restart leaves.
        /// </summary>
        public void StartGame(int StartingLevel, int StartRetries)
        {
            Game.PlayLevelMusic(StartingLevel);
            Game.FadeOut(new XULScreen.Operation(() =>
            {
                StarterGame.GetGame().NextScreen(new GamePlayScreen());

                Game.RestartGame(StartingLevel);
                Game.Tries = StartRetries;
                StarterGame.RespawnSound();
            }
                )
            );

        }

        /// <summary>
        /// Clears all four active flags and then activates only the primary player; the others join
        /// on the selection screen.
        /// </summary>
        public void StartMultiplayer()
        {
            Game.Audio.PlayMusic("GamePlayMusic");
            Game.PlayerActive[0] = false; Game.PlayerActive[1] = false; Game.PlayerActive[2] = false; Game.PlayerActive[3] = false;
            Game.PlayerActive[(int)StarterGame.PrimaryPlayer] = true;
            Game.FadeOut(new XULScreen.Operation(() =>
            {
                StarterGame.GetGame().NextScreen(new MultiplayerLevelSelectScreen());
            }
                )
            );

        }

        public override void UpdateControls()
        {
            if (PopUp != null) PopUp.UpdateControls();
            base.UpdateControls();
        }

        public override void Update(bool Paused)
        {
            try
            {
                // While the info item is highlighted outside trial mode, the HighScore text shows
                // a code derived from the primary gamer's tag; any exception is swallowed so the
                // menu keeps updating.
                if (!Guide.IsTrialMode && MenuItems[MenuSelection].GetString() == "Elsalio Games")
                {
                    var game = StarterGame.GetGame();
                    var gamer = Gamer.SignedInGamers[StarterGame.PrimaryPlayer];
                    if (gamer != null)
                    {
                        string gamertag = gamer.Gamertag;
                        game.HighScore.String = "Elsalio Game Code: " + game.Settings.GetElsalioCode(gamertag, "MarbleMasters");
                    }
                }
            }
            catch { }

            // An open pop-up blocks the menu's own update.
            if (PopUp != null)
            {
                PopUp.Update(Paused);
                return;
            }
            base.Update();
        }
    }
    public class OptionScreen : SelectionScreen
    {
        public OptionScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "TitleMenuScreen.xml";
            var BackItem = AddMenuItem("Back", () => 
                 Game.FadeOut(new XULScreen.Operation(()=> {Game.ActiveScreen = new TitleMenuScreen(); SaveChanges(); 
                 })));

            // Back and the exit action share one path: fade, reopen the title menu, then save
            // settings.
            ExitOperation = () => BackItem.OnActivate();

            // Volume bars.
            AddMenuItem(() => "Music Volume: " + FloatToIntString(Game.Settings.MusicVolume),
                ()=> { Game.Settings.MusicVolume -= 0.1f; Game.Audio.UpdateVolumes(); Game.Audio.PlayCue("MenuClick"); },
              ()=> { Game.Settings.MusicVolume += 0.1f; Game.Audio.UpdateVolumes(); Game.Audio.PlayCue("MenuClick"); }
            );

            // Each press moves the volume by 0.1 and applies it through UpdateVolumes before the
            // click cue plays.
            AddMenuItem(() => "SFX Volume: " + FloatToIntString(Game.Settings.SFXVolume),
                ()=> { Game.Settings.SFXVolume -= 0.1f; Game.Audio.UpdateVolumes();  Game.Audio.PlayCue("MenuClick"); },
                ()=> { Game.Settings.SFXVolume += 0.1f; Game.Audio.UpdateVolumes(); Game.Audio.PlayCue("MenuClick"); }
                );
        }

        /// <summary>
        /// Persists settings before the base handling.
        /// </summary>
        public override void SaveChanges()
        { 
            StarterGame.GetGame().Settings.SaveSettings();
            base.SaveChanges();
        }

        public override void Update(bool Paused)
        {

            // Holding both triggers past 0.9 and newly pressing Y resets progress to level 1 and
            // CompletionRetries to MaxTries; this is saved only when Back runs SaveChanges.
            if (LastPad.Triggers.Left > 0.9f)
            {
                if (LastPad.Triggers.Right > 0.9f && NewY)
                { 
                    Game.Settings.CompletionRetries = StarterGame.MaxTries;
                    Game.Settings.HighestLevel = 1;
                    Game.Audio.PlayCue("MenuActivate");
                }
            }
            base.Update();
        }
    }

    public class ElsalioGamesScreen : GameScreen
    {
        public ElsalioGamesScreen()
        {
            StarterGame.GetGame().QuePage = StarterGame.XULLanguage + "ElsalioGames.xml";
        }

        public override void Update(bool Paused)
        {
            var Game = StarterGame.GetGame();
            if (Game.HasNoControl()) return;

            // Edge-detects A or B, so a held button triggers only once.
            bool NewA = GamePadState.Buttons.A == ButtonState.Pressed && LastGamePad.Buttons.A == ButtonState.Released;
            bool NewB = GamePadState.Buttons.B == ButtonState.Pressed && LastGamePad.Buttons.B == ButtonState.Released;

            if (NewA || NewB)
            {
                Game.FadeOut(new XULScreen.Operation(() =>
                {
                    Game.NextScreen(new TitleMenuScreen());
                    // Reloads level 1 as the title menu's backdrop.
                    Game.LoadLevel(1, false);
                }));
            }
            base.Update(Paused);
        }
    }
}
