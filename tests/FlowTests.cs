/*
 * Drives whole game flows through the shared Game with simulated pad taps and key presses. It
 * covers losing by falling or by the clock, pausing, the level keys, finishing the last level, the
 * title's skill text and the trial's purchase page. Each test reaches a screen by Play or by
 * setting ActiveScreen. Until waits for a state change, and Settle is called before a button is
 * tapped on a newly shown screen.
 */
using MarbleArena;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;
using static Tests.Harness;
using static Tests.Pads;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Tests
{
    /// <summary>Losing, pausing, the level keys, finishing and the trial's purchase page.</summary>
    public class FlowTests
    {
        /// <summary>
        /// Printable keys are sent by their character and Escape by 27.
        /// </summary>
        const int KeyP = 'p', KeyTilde = '`', KeyNext = ']', KeyPrevious = '[', KeyEscape = 27, KeyF5 = 0x4000003E;

        /// <summary>
        /// The object is looked up on every use, so it follows the fresh object that each load
        /// makes. It is null when no object is named You, as after the last level is won.
        /// </summary>
        static SceneObject You
        {
            get { return Game.GetSceneObject("You"); }
        }

        [Fact]
        public void FallingLosesAfter45FramesSavesTheTryAndARetryCountsOneMore()
        {
            Play(1);
            Game.Tries = 2;
            // Putting the marble at this point sends it off the floor, so it falls.
            Place("You", new Vector3(90, 1, 23));
            Until(() => Game.ActiveScreen is LoseScreen, 120);
            // Tries was 2 before the fall, so the saved count of 3 includes the try just lost.
            Assert.Equal(3, Game.Settings.SaveRetries);
            // The health bar stays up for at least 40 frames of the lose screen and is gone, with
            // control back, within 10 more. Only then is A tapped.
            Frames(40);
            Assert.NotNull(Game.XULBase.GetWidget("HealthBar"));
            Until(() => Game.XULBase.GetWidget("HealthBar") == null && !Game.HasNoControl(), 10);
            Tap(0, Buttons.A);
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.Tries == 3);
        }

        [Fact]
        public void TimeUpLosesAtOnceAndBQuitsToTheTitle()
        {
            Play(2);
            // A clock of 2 reaches the lose screen within two frames, with no delay after it runs
            // out.
            Game.TimeRemaining = 2;
            Frames(2);
            Assert.IsType<LoseScreen>(Game.ActiveScreen);
            Assert.Equal("Time Up!", Variable("LoseReason"));
            Settle();
            Tap(0, Buttons.B);
            Until(() => Game.ActiveScreen is TitleScreen);
        }

        [Fact]
        public void PracticeLossQuitsToTheMenuOnPractice()
        {
            Game.Settings.SaveLevel = 0;
            Play(1, true);
            Place("You", new Vector3(90, 1, 23));
            Until(() => Game.ActiveScreen is LoseScreen, 120);
            LeavePracticeToTheMenu(Buttons.B);
        }

        [Fact]
        public void StartAndKeysPauseAndFreezePhysicsAndYRestartsWithOneMoreTry()
        {
            Play(1);
            Tap(0, Buttons.Start);
            Assert.True(Game.Paused);
            Assert.Equal("Paused", Variable("StartNote"));
            // Velocity is set by hand while paused. The unchanged position after 10 frames shows
            // the physics step is not running.
            You.CollisionMove.Velocity = new Vector3(5, 0, 0);
            Vector3 Before = You.World.Translation;
            Frames(10);
            Assert.Equal(Before, You.World.Translation);
            Key(KeyP);
            Assert.False(Game.Paused);
            // The tilde key toggles pause both ways, while P is shown only unpausing.
            Key(KeyTilde);
            Assert.True(Game.Paused);
            Key(KeyTilde);
            Frames(5);
            Assert.NotEqual(Before, You.World.Translation);
            int Tries = Game.Tries;
            Tap(0, Buttons.Y);
            Assert.True(Game.IsFading);
            Until(() => Game.Tries == Tries + 1);
            // A restart puts the marble back at X 45, since 45 - 90 = -45, the same start that F5
            // restores below.
            Assert.Equal(-45f, You.World.Translation.X - 90f, 1);
        }

        [Fact]
        public void LevelKeysReloadStepThroughLevelsAndEscapeQuits()
        {
            Play(1);
            Place("You", new Vector3(50, 1, 23));
            // F5 reloads the level, moving the marble from X 50 back to its start at 45.
            Key(KeyF5);
            Assert.Equal(45f, You.World.Translation.X, 1);
            // Stepping to the next or previous level changes CurrentLevel and leaves the game
            // paused.
            Key(KeyNext);
            Assert.Equal(2, Game.CurrentLevel);
            Assert.True(Game.Paused);
            Key(KeyPrevious);
            Assert.Equal(1, Game.CurrentLevel);
            Assert.True(Game.Paused);
            // Escape sent with true must exit the game. It is then sent with false, so the key is
            // not left as the first call set it.
            Assert.True(Exits(() => Key(KeyEscape, true)));
            Key(KeyEscape, false);
        }

        [Fact]
        public void WinningTheLastLevelFinishesTheGameKeepsTheBestRetriesAndGoesToTheLogo()
        {
            Play(2);
            // With 5 tries against a stored best of 7, finishing must keep the lower 5 and clear
            // the saved level to 0.
            Game.Tries = 5;
            Game.Settings.SaveLevel = 3;
            Game.Settings.CompletionRetries = 7;
            Game.ActiveScreen = new WinScreen();
            Settle();
            Tap(0, Buttons.A);
            Until(() => Game.ActiveScreen is FinishGameScreen);
            // The finish screen keeps the map loaded but has no player marble.
            Assert.NotNull(Game.GetSceneObject("Map"));
            Assert.Null(You);
            Assert.Equal(0, Game.Settings.SaveLevel);
            Assert.Equal(5, Game.Settings.CompletionRetries);
            Settle();
            Tap(0, Buttons.Back);
            Until(() => Game.ActiveScreen is LogoScreen, 200);
        }

        [Fact]
        public void SkillTextNamesTheRetriesOfACompletedGame()
        {
            // A highest level of 51 makes the title show the completion skill text. The finally
            // block puts it back to 1 for the tests that share Game.
            Game.Settings.HighestLevel = 51;
            try
            {
                Game.Settings.CompletionRetries = 4;
                Frames(1);
                // The wording changes with the retry count: 4 gives a plural "Retries", 1 gives
                // "Super" and a singular "Retry", and 0 gives "Perfect".
                Assert.Equal("Skill: Marble Master (4 Retries)", Variable("HighScore"));
                Game.Settings.CompletionRetries = 1;
                Frames(1);
                Assert.Equal("Skill: Super Marble Master(1 Retry)", Variable("HighScore"));
                Game.Settings.CompletionRetries = 0;
                Frames(1);
                Assert.Equal("Skill: Perfect Marble Master", Variable("HighScore"));
            }
            finally
            {
                Game.Settings.HighestLevel = 1;
            }
        }

        [Fact]
        public void AMarbleHitInTheTrialOpensThePurchasePageAndBContinues()
        {
            Play(2);
            Assert.True(Game.BugWithTrial);
            // Enemy0 starts 1.9 units to the right of You and moves toward it at 10 units per
            // second along -X, so the two touch within two frames.
            Place("Enemy0", You.World.Translation + new Vector3(1.9f, 0, 0), new Vector3(-10, 0, 0));
            Frames(2);
            Assert.IsType<PurchaseScreen>(Game.ActiveScreen);
            Settle();
            Assert.Equal("Sign In", Variable("TrialPurchase"));
            Assert.Equal("Continue", Variable("TrialCancel"));
            Assert.Equal("Sign in with an account that can purchase.", Variable("LoseReason"));
            // While signed out, A on Sign In leaves the purchase page open. B continues the game
            // unpaused.
            Tap(0, Buttons.A);
            Assert.IsType<PurchaseScreen>(Game.ActiveScreen);
            Tap(0, Buttons.B);
            Assert.IsType<GamePlayScreen>(Game.ActiveScreen);
            Assert.False(Game.Paused);
        }

        [Fact]
        public void FromLevel14ThePurchasePageQuitsToTheTitleAndItLeavesWhenTheTrialEnds()
        {
            Play(2);
            // From level 14 the cancel button reads Quit and takes the player to the title rather
            // than back to play.
            Game.CurrentLevel = 14;
            Game.ActiveScreen = new PurchaseScreen();
            Settle();
            Assert.Equal("Quit", Variable("TrialCancel"));
            Tap(0, Buttons.B);
            Until(() => Game.ActiveScreen is TitleScreen);
            Play(2);
            Game.ActiveScreen = new PurchaseScreen();
            Settle();
            // Turning trial mode off makes the purchase page return to play on the next frame. The
            // finally block restores the shared trial flag for other tests.
            Guide.IsTrialMode = false;
            try
            {
                Frames(1);
                Assert.IsType<GamePlayScreen>(Game.ActiveScreen);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
