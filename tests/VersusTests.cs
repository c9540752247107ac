/*
 * Covers the multiplayer arena select and matches. Select leaves only pad 0 active before opening
 * the select screen. StartMatch confirms on pad 0 and waits until play settles. Drop shifts a
 * marble 40 units along X, off the arena, to knock it out. Wins and ties are read from the
 * LevelNote HUD variable.
 */
using MarbleArena;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.Harness;
using static Tests.Pads;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Tests
{
    public class VersusTests
    {
        static void Select()
        {
            for (int i = 0; i < 4; i++)
            {
                // Only pad 0 starts active, so other pads must join with A.
                Game.PlayerActive[i] = i == 0;
            }
            Open(() => new MultiplayerLevelSelectScreen());
        }

        static void Drop(string Name)
        {
            Place(Name, Game.GetSceneObject(Name).World.Translation + new Vector3(40, 0, 0));
        }

        /// <summary>The primary pad starts the match on the arena select; waits until it is under way.</summary>
        static void StartMatch()
        {
            Tap(0, Buttons.A);
            Until(() => Game.ActiveScreen is MultiplayerPlayScreen);
            Settle();
        }

        [Fact]
        public void ArenasWrapAndPadsJoinLeaveAndTheTrialAsksToPurchase()
        {
            Select();
            // Left is pressed until arena 1 is reached, at most five times. One more left then
            // wraps to arena 5.
            for (int i = 0; i < 5 && Game.CurrentLevel != 1; i++)
            {
                Tap(0, Buttons.DPadLeft);
            }
            Tap(0, Buttons.DPadLeft);
            Assert.Equal(5, Game.CurrentLevel);
            Assert.Equal("<- Arena 5 ->", Variable("VsLevel"));
            Assert.True(Game.Paused);
            Tap(0, Buttons.DPadRight);
            Assert.Equal(1, Game.CurrentLevel);
            Tap(1, Buttons.A);
            Assert.True(Game.PlayerActive[1] && Game.XULBase.GetWidget("Active1").Visible && !Game.XULBase.GetWidget("Inactive1").Visible);
            Tap(1, Buttons.B);
            Assert.False(Game.PlayerActive[1]);
            // With pad 2 joined, pad 0's A still does not start the match in trial mode. The
            // select screen is still up 40 frames later.
            Tap(2, Buttons.A);
            Tap(0, Buttons.A);
            Frames(40);
            Assert.IsType<MultiplayerLevelSelectScreen>(Game.ActiveScreen);
            Tap(0, Buttons.Back);
            Until(() => Game.ActiveScreen is TitleMenuScreen);
        }

        [Fact]
        public void MatchNeedsTwoPlayersThenPadsRollTheArenaShrinksAndTheLastMarbleWins()
        {
            // Full-version mode is needed for a match to start.
            Guide.IsTrialMode = false;
            try
            {
                Select();
                // A single active player cannot start a match.
                Tap(0, Buttons.A);
                Frames(40);
                Assert.IsType<MultiplayerLevelSelectScreen>(Game.ActiveScreen);
                Tap(2, Buttons.A);
                StartMatch();
                // Pad 1 never joined, so it has no marble.
                Assert.Null(Game.GetSceneObject("P1"));
                Assert.Null(Game.GetSceneObject("Spike3"));
                // The length of the map's Right vector is used as its radius. The radius shrinks
                // as the match runs.
                float Radius = Game.GetSceneObject("Map").World.Right.Length();
                Vector3 Start = Game.GetSceneObject("P2").World.Translation;
                // Pushing pad 2's stick along its first axis moves P2 toward +Z.
                Hold(2, 1f, 0f);
                Frames(15);
                Hold(2);
                Assert.True(Game.GetSceneObject("P2").World.Translation.Z > Start.Z + 0.5f);
                // Stopping P2 keeps it on the arena while the shrink is measured.
                Game.GetSceneObject("P2").CollisionMove.Velocity = Vector3.Zero;
                Frames(55);
                Assert.True(Game.GetSceneObject("Map").World.Right.Length() < Radius);
                Drop("P0");
                // With P0 dropped, pad index 2 is the last marble, announced as "Player 3 wins!".
                Until(() => Variable("LevelNote") == "Player 3 wins!", 200);
                Assert.True(Game.Paused);
                Frames(120);
                Tap(3, Buttons.A);
                Until(() => Game.ActiveScreen is MultiplayerLevelSelectScreen);
                Settle();
                StartMatch();
                // Back during a match returns to arena select.
                Tap(0, Buttons.Back);
                Until(() => Game.ActiveScreen is MultiplayerLevelSelectScreen);
                Settle();
                StartMatch();
                Drop("P0");
                Drop("P2");
                // Dropping both remaining marbles gives a tie.
                Until(() => Variable("LevelNote") == "Tie", 200);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
