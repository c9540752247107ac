/*
 * Walks the title and main menu screens with simulated pads and checks their labels, cursors and
 * saved settings. Menu sets the save level before opening the title menu, because the first item
 * and its confirm flow depend on it. The tests read widget state straight from the XUL tree:
 * visibility for cursors and pop-ups, and a label's red channel for the pulse. Each test ends by
 * waiting for the expected screen, so the next one starts from a settled state.
 */
using MarbleArena;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PlayerIndex = Microsoft.Xna.Framework.PlayerIndex;
using Xunit;
using static Tests.Harness;
using static Tests.Pads;

namespace Tests
{
    public class MenuTests
    {
        static TitleMenuScreen Menu(int SaveLevel)
        {
            Game.Settings.SaveLevel = SaveLevel;
            // The save level must be set before the screen opens, because the menu builds its
            // first item from it.
            return Open(() => new TitleMenuScreen());
        }

        static bool Visible(string Name)
        {
            return Game.XULBase.GetWidget(Name).Visible;
        }

        static int Red(string Name)
        {
            // Only the red channel is read. It tells a selected, pulsing label apart from the
            // fixed 230 of an unselected one.
            return ((XUL.XULLabelWidget)Game.XULBase.GetWidget(Name)).Color.R;
        }

        [Fact]
        public void TitleConfirmOnAnyPadMakesItPrimaryAndOpensTheMenu()
        {
            Open(() => new TitleScreen());
            // Y is not a confirm button, so the title screen stays.
            Tap(0, Buttons.Y);
            Assert.IsType<TitleScreen>(Game.ActiveScreen);
            // The high-score line is rebuilt every frame, so one frame after HighestLevel changes
            // it shows "Skill: Level 4".
            Game.Settings.HighestLevel = 4;
            Frames(1);
            Assert.Equal("Skill: Level 4", Variable("HighScore"));
            // Confirming with pad index 2 (Start) makes that pad the primary player,
            // PlayerIndex.Three.
            Tap(2, Buttons.Start);
            Until(() => Game.ActiveScreen is TitleMenuScreen);
            Assert.Equal(PlayerIndex.Three, StarterGame.PrimaryPlayer);
        }

        [Fact]
        public void MenuWrapsBothWaysMovesTheCursorPulsesAndBacksOut()
        {
            Menu(0);
            Frames(1);
            Assert.Equal("New Game", Label("Text0"));
            Assert.Equal("Purchase", Label("Text1"));
            Assert.True(Visible("Cursor0") && !Visible("Cursor1"));
            // Up from the first item wraps to the last, "Exit to Dashboard" at index 6. Down then
            // wraps back to index 0.
            Tap(0, Buttons.DPadUp);
            Assert.Equal("Exit to Dashboard", Label("Text6"));
            Assert.True(Visible("Cursor6") && !Visible("Cursor0"));
            Assert.Equal(230, Red("Text0"));
            // A quarter pulse apart the colour differs clearly, at one of two such steps whatever the phase.
            int Before = Red("Text6");
            Frames(16);
            int Quarter = Red("Text6");
            Frames(16);
            Assert.True(System.Math.Abs(Quarter - Before) > 10 || System.Math.Abs(Red("Text6") - Quarter) > 10, "no pulse");
            Tap(0, Buttons.DPadDown);
            Assert.True(Visible("Cursor0"));
            // B backs out of the menu to the title screen.
            Tap(0, Buttons.B);
            Until(() => Game.ActiveScreen is TitleScreen);
        }

        [Fact]
        public void NewGameStartsLevelOne()
        {
            Menu(0);
            Tap(0, Buttons.A);
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.CurrentLevel == 1 && !Game.IsFading);
            // A new game resets Tries to 0 and is never a practice run.
            Assert.Equal(0, Game.Tries);
            Assert.False(Game.IsPracticing);
        }

        [Fact]
        public void NewGameOverASaveAsksFirst()
        {
            Menu(2);
            // With a save, item 0 is Continue, so down moves to New Game. Confirming it opens the
            // overwrite pop-up instead of starting.
            Tap(0, Buttons.DPadDown);
            Tap(0, Buttons.A);
            Assert.True(Visible("PopUp"));
            // B closes the pop-up and stays on the menu. The two A taps that follow reopen it and
            // accept, which clears SaveLevel to 0.
            Tap(0, Buttons.B);
            Assert.False(Visible("PopUp"));
            Assert.IsType<TitleMenuScreen>(Game.ActiveScreen);
            Tap(0, Buttons.A);
            Tap(0, Buttons.A);
            Assert.Equal(0, Game.Settings.SaveLevel);
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.CurrentLevel == 1);
        }

        [Fact]
        public void ContinueStartsAtTheSavedLevelWithOneMoreRetry()
        {
            Game.Settings.SaveRetries = 3;
            Menu(2);
            Assert.Equal("Continue Game: Level 2", Label("Text0"));
            Tap(0, Buttons.A);
            // Continuing adds one retry to the save at once, 3 becoming 4. The game starts with
            // Tries at 3, the count before the increment.
            Assert.Equal(4, Game.Settings.SaveRetries);
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.CurrentLevel == 2 && Game.Tries == 3);
        }

        [Fact]
        public void PracticeStaysInTheUnlockedRangeAndPlaysInPracticeMode()
        {
            Game.Settings.HighestLevel = 2;
            Game.Tries = 0;
            TitleMenuScreen.PracticeLevel = 1;
            TitleMenuScreen Screen = Menu(0);
            Screen.SelectMenuItem("Practice");
            // The practice level is clamped to 1..HighestLevel. Left at 1 stays 1, and two rights
            // from 1 stop at 2. The label adds a hint once the top is reached.
            Tap(0, Buttons.DPadLeft);
            Assert.Equal("Practice Level: 1 ", Label("Text3"));
            Tap(0, Buttons.DPadRight);
            Tap(0, Buttons.DPadRight);
            Assert.Equal("Practice Level: 2 (Complete more levels)", Label("Text3"));
            Tap(0, Buttons.A);
            // The wait includes an empty QuePage so the play page has finished loading before the
            // retries label is read.
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.CurrentLevel == 2 && Game.QuePage == "");
            Assert.True(Game.IsPracticing);
            Frames(1);
            Assert.Equal("0 (Practice)", Variable("Retries"));
            // Practice mode is static game state, so it is cleared for later tests.
            Game.IsPracticing = false;
        }

        [Fact]
        public void OptionsChangeClampAndSaveTheVolumesAndTriggersWithYResetProgress()
        {
            Game.Settings.MusicVolume = 0.9f;
            Game.Settings.SFXVolume = 0.85f;
            Game.Settings.HighestLevel = 7;
            OptionScreen Screen = Open(() => new OptionScreen());
            Tap(0, Buttons.DPadDown);
            // Each step changes the volume by 0.1 and is clamped to 0..1. Music goes 0.9 to 1.0
            // and stays at 1.0 on the second right.
            Tap(0, Buttons.DPadRight);
            Tap(0, Buttons.DPadRight);
            Assert.Equal(1f, Game.Settings.MusicVolume);
            Assert.Equal("Music Volume: 10", Label("Text1"));
            Tap(0, Buttons.DPadDown);
            // SFX goes from 0.85 to 0.75, which the label shows as 8.
            Tap(0, Buttons.DPadLeft);
            Assert.Equal("SFX Volume: 8", Label("Text2"));
            // Both triggers are held for a frame before Y is added. The progress reset only fires
            // with all three down, and it sets HighestLevel back to 1.
            Hold(0, Buttons.LeftTrigger, Buttons.RightTrigger);
            Frames(1);
            Tap(0, Buttons.LeftTrigger, Buttons.RightTrigger, Buttons.Y);
            Assert.Equal(1, Game.Settings.HighestLevel);
            Tap(0, Buttons.Back);
            Until(() => Game.ActiveScreen is TitleMenuScreen);
            // A fresh Settings loaded from storage shows that backing out saved the volumes and
            // the reset.
            Settings Saved = new Settings();
            Saved.LoadSettings();
            Assert.Equal(0.75f, Saved.SFXVolume, 3);
            Assert.Equal(1, Saved.HighestLevel);
        }

        [Fact]
        public void GamerCodeNeedsTheFullVersionAndASignedInGamerAndTheElsalioPageGoesBack()
        {
            // The code line needs both the full version and a signed-in gamer on pad one. It falls
            // back to the skill line when either is missing.
            Guide.IsTrialMode = false;
            try
            {
                Menu(0);
                Tap(0, Buttons.DPadUp);
                Tap(0, Buttons.DPadUp);
                Assert.Equal("Elsalio Games", Label("Text4"));
                Assert.StartsWith("Skill", Variable("HighScore"));
                Gamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer { Gamertag = "Tester" };
                Frames(1);
                Assert.Equal("Elsalio Game Code: noknbidf", Variable("HighScore"));
                Guide.IsTrialMode = true;
                Frames(1);
                Assert.StartsWith("Skill", Variable("HighScore"));
                Tap(0, Buttons.A);
                Until(() => Game.ActiveScreen is ElsalioGamesScreen && !Game.HasNoControl());
                Tap(0, Buttons.B);
                Until(() => Game.ActiveScreen is TitleMenuScreen);
            }
            finally
            {
                // Trial mode and sign-in are shared static state, so they are restored even if an
                // assertion fails.
                Guide.IsTrialMode = true;
                Gamer.SignedInGamers[PlayerIndex.One] = null;
            }
        }

        [Fact]
        public void ExitToDashboardClosesTheGame()
        {
            Menu(0);
            Tap(0, Buttons.DPadUp);
            // Exits reports whether holding A on the last item made the game close.
            Assert.True(Exits(() => Hold(0, Buttons.A)));
        }
    }
}
