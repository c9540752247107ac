/*
 * Loads level 2 through the shared Game and checks the game values its scene sets: the clock, the
 * level note, the trial flag and the ground height. It then round-trips component fields through a
 * SerializationInfo, each under its stored key, and runs frames to show the floor growing at one
 * overall rate whether or not versus play is on.
 */
using System.Runtime.Serialization;
using MarbleArena;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class ComponentTests
    {
        [Fact]
        public void LevelPropertiesSetTheGameFromTheSceneAndScalingGrowsTheFloor()
        {
            Open(() =>
            {
                Game.IsPracticing = false;
                Game.LoadLevel(2, false);
                // The expected clock is 30 * 60 = 1800, in whatever unit TimeRemaining counts.
                Assert.Equal(30 * 60, Game.TimeRemaining);
                Assert.Equal("The floor grows. Beat the clock!", Game.LevelNote.String);
                Assert.True(Game.BugWithTrial);
                Assert.Equal(-4f, Game.GroundPosition);
                return new GamePlayScreen();
            });
            LevelPropertiesComponent Properties = Game.GetSceneObject("Level").Components.GetComponent<LevelPropertiesComponent>(false);
            Assert.Equal("Growing Pains", Properties.LevelName);
            // The scene gives both comments the same text. The trial comment is changed before the
            // round trip, so the copy shows it took the new value and not a default.
            Assert.Equal(Properties.LevelComment, Properties.TrialComment);
            Properties.TrialComment = "Buy the full game";
            SerializationInfo Info = new SerializationInfo(typeof(LevelPropertiesComponent), new FormatterConverter());
            Properties.GetObjectData(Info, new StreamingContext());
            LevelPropertiesComponent Copy = new LevelPropertiesComponent();
            Copy.SetObjectData(Info, new StreamingContext());
            Assert.Equal(new[] { "Buy the full game", "Growing Pains" }, new[] { Copy.TrialComment, Copy.LevelName });

            // The floor's radius is the length of its World.Right vector, so a growing scale shows
            // up as a longer vector.
            float Radius = Game.GetSceneObject("Map").World.Right.Length();
            Frames(40);
            float Grown = Game.GetSceneObject("Map").World.Right.Length() / Radius;
            Assert.True(Grown > 1);
            // In versus the floor scales one frame in four, at the same rate overall.
            Game.IsMultiplayer = true;
            Radius = Game.GetSceneObject("Map").World.Right.Length();
            Frames(40);
            // The flag is reset before the assertion, so a failing check does not leave versus on
            // for other tests that share Game.
            Game.IsMultiplayer = false;
            Assert.Equal(Grown, Game.GetSceneObject("Map").World.Right.Length() / Radius, 4);
        }

        [Fact]
        public void ComponentDataRoundTripsUnderItsKeys()
        {
            SerializationInfo Info = new SerializationInfo(typeof(AIComponent), new FormatterConverter());
            new AIComponent { AIPower = 0.3f, TargetUpdateRate = 5, TargetName = "P1" }.GetObjectData(Info, new StreamingContext());
            AIComponent Copy = new AIComponent();
            Copy.SetObjectData(Info, new StreamingContext());
            Assert.Equal(new object[] { 0.3f, 5, "P1" }, new object[] { Copy.AIPower, Copy.TargetUpdateRate, Copy.TargetName });

            Info = new SerializationInfo(typeof(AIComponent), new FormatterConverter());
            // A component saved with a null target name reads back as "You" rather than null.
            new AIComponent { TargetName = null }.GetObjectData(Info, new StreamingContext());
            Copy.SetObjectData(Info, new StreamingContext());
            Assert.Equal("You", Copy.TargetName);

            Info = new SerializationInfo(typeof(ScalingComponent), new FormatterConverter());
            new ScalingComponent { ScalePercent = 101f }.GetObjectData(Info, new StreamingContext());
            // The field ScalePercent is stored under the key "ScaleRate", not under its own name.
            Assert.Equal(101f, Info.GetSingle("ScaleRate"));
            ScalingComponent Scaling = new ScalingComponent();
            Scaling.SetObjectData(Info, new StreamingContext());
            Assert.Equal(101f, Scaling.ScalePercent);
        }
    }
}
