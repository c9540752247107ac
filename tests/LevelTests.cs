/*
 * Drives the marble levels end to end and checks what the player sees and what gets saved. Each
 * test starts a level, advances a set number of frames, then checks scene objects, HUD variables,
 * the active screen and the saved settings. The tests move objects with Place, push the sticks
 * with Hold and use Damage to reach the health component. Objects are always looked up again by
 * name, because destroyed objects vanish from the lookup: after a shatter, Find returns null.
 */
using System.Linq;
using MarbleArena;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;
using static Tests.Harness;
using static Tests.Pads;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Looks the object up on every call, so a removed object reads as null rather than as a
        /// stale reference.
        /// </summary>
        static SceneObject Find(string Name)
        {
            return Game.GetSceneObject(Name);
        }

        static DamageComponent Damage(string Name)
        {
            return Find(Name).Components.GetComponent<DamageComponent>(false);
        }

        [Fact]
        public void IntroCountsInThenTheStickRollsTheMarble()
        {
            // Clears practice mode and makes pad one primary before loading, so the intro runs as
            // a normal game.
            Game.IsPracticing = false;
            StarterGame.PrimaryPlayer = Microsoft.Xna.Framework.PlayerIndex.One;
            Game.LoadLevel(1, false);
            Game.ActiveScreen = new GamePlayScreen();
            Frames(2);
            Assert.Equal("Level 1", Variable("StartNote"));
            Settle();
            Frames(1);
            Assert.Equal("GO!", Variable("StartNote"));
            Vector3 Start = Find("You").World.Translation;
            // Pushing the left stick's second axis moves the marble along +X. The check after 30
            // frames only needs more than one unit of travel.
            Hold(0, 0f, 1f);
            Frames(30);
            Hold(0);
            Assert.True(Find("You").World.Translation.X > Start.X + 1f);
            // After 40 more frames the start note has been cleared to an empty string.
            Frames(40);
            Assert.Equal("", Variable("StartNote"));
        }

        [Fact]
        public void HudShowsHealthTimeAndLevel()
        {
            Play(2);
            // Setting health to 40 should read "40%". The bar should fill 0.4 of its parent's
            // width, to two decimal places.
            Damage("You").Health = 40f;
            Frames(10);
            Assert.Equal("40%", Variable("Health"));
            XUL.XULWidget Bar = Game.XULBase.GetWidget("HealthBar");
            Assert.Equal(0.4f * Bar.Parent.Size.X, Bar.Size.X, 2);
            Assert.Equal("2", Variable("Level"));
            // The timer starts at 30 * 60 and has already ticked down, so the HUD time begins with
            // "29.".
            Assert.True(Game.TimeRemaining < 30 * 60);
            Assert.StartsWith("29.", Variable("Time"));
        }

        [Fact]
        public void EnemiesArePassiveOnLevelOneAndPushTowardThePlayerFromLevelTwoWhileSpikesSpin()
        {
            Play(1);
            Vector3 Enemy = Find("Enemy0").World.Translation;
            Vector3 Facing = Find("SpikeBall").World.Forward;
            // On level one, 40 frames leave the enemy exactly where it was while the spike ball's
            // facing has changed.
            Frames(40);
            Assert.Equal(Enemy, Find("Enemy0").World.Translation);
            Assert.NotEqual(Facing, Find("SpikeBall").World.Forward);
            // Straight above the player an enemy has no way to push.
            Place("Enemy0", Find("You").World.Translation + new Vector3(0, 4, 0));
            Frames(2);
            // The check only needs the position to stay a number after the push runs with no
            // horizontal direction.
            Assert.False(float.IsNaN(Find("Enemy0").World.Translation.X));
            Play(2);
            float Before = Vector3.Distance(Find("Enemy0").World.Translation, Find("You").World.Translation);
            Frames(40);
            // From level two, 40 frames should close the enemy-to-player distance by more than one
            // unit.
            Assert.True(Vector3.Distance(Find("Enemy0").World.Translation, Find("You").World.Translation) < Before - 1f);
        }

        [Fact]
        public void EnemiesOffTheEdgeDieThenTheLevelIsWonSavedAndTheNextLoads()
        {
            Play(1);
            // Tries is set to 2 so the saved retry count can be checked against it below.
            Game.Tries = 2;
            // X = 80 is off the arena for both enemies, so they fall and are destroyed.
            Place("Enemy0", new Vector3(80, 1, 23));
            Place("Enemy1", new Vector3(80, 1, 30));
            Until(() => Game.ActiveScreen is WaitForWinScreen, 120);
            Assert.True(Damage("Enemy0").IsDestroyed);
            // The wait screen must last past 50 more frames before the win screen shows.
            Frames(50);
            Assert.IsType<WaitForWinScreen>(Game.ActiveScreen);
            Until(() => Game.ActiveScreen is WinScreen, 30);
            Assert.Equal(2, Game.Settings.SaveLevel);
            Assert.Equal(2, Game.Settings.SaveRetries);
            Settle();
            Tap(0, Buttons.A);
            Until(() => Game.ActiveScreen is GamePlayScreen && Game.CurrentLevel == 2);

            // The practice run below must leave SaveLevel at 0, proving practice wins are not
            // saved.
            Game.Settings.SaveLevel = 0;
            Play(1, true);
            Place("Enemy0", new Vector3(80, 1, 23));
            Place("Enemy1", new Vector3(80, 1, 30));
            Until(() => Game.ActiveScreen is WinScreen, 200);
            Assert.Equal(0, Game.Settings.SaveLevel);
            LeavePracticeToTheMenu(Buttons.A);
        }

        [Fact]
        public void SpikesTakeHealthAndShatterMarbles()
        {
            Play(1);
            Vector3 Spike = Find("SpikeBall").World.Translation;
            Damage("Enemy0").Health = 1f;
            // The enemy sits 2.1 units to the +X side and the spike ball is launched toward it at
            // 10 units per frame step. At 1 health it shatters into seven unnamed objects.
            Place("Enemy0", Spike + new Vector3(2.1f, 0, 0));
            Place("SpikeBall", Spike, new Vector3(10, 0, 0));
            Frames(2);
            Assert.Null(Find("Enemy0"));
            Assert.Equal(7, Game.sceneInterface.ObjectManager.Objects.Count(Object => Object.Name == ""));

            Place("You", Spike + new Vector3(-2.1f, 0, 0));
            Place("SpikeBall", Spike, new Vector3(-10, 0, 0));
            Frames(2);
            // A single hit from full health takes some health but not all, leaving it between 1
            // and 99.
            Assert.InRange(Damage("You").Health, 1f, 99f);
            Damage("You").Health = 1f;
            Place("You", Spike + new Vector3(-2.1f, 0, 0));
            Place("SpikeBall", Spike, new Vector3(-10, 0, 0));
            Frames(2);
            // At 1 health the same hit shatters the player: the marble is hidden and the lose
            // screen follows within 5 frames.
            Assert.Equal(ObjectVisibility.None, Find("You").Visibility);
            Until(() => Game.ActiveScreen is LoseScreen, 5);
        }

        [Fact]
        public void AcceleratorPushesTheMarbleAlongItsFacing()
        {
            Play(1);
            Vector3 Pad = Find("Accelerator").World.Translation;
            // Dropped 1.5 units above the pad, the marble lands and gets an acceleration
            // component. That component drives its velocity below -2 on Z.
            Place("You", Pad + new Vector3(0, 1.5f, 0));
            Frames(10);
            Assert.NotNull(Find("You").Components.GetComponent<AccelerationComponent>(false));
            Assert.True(Find("You").CollisionMove.Velocity.Z < -2f);
        }
    }
}
