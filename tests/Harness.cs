using System;
using System.IO;
using System.Reflection;
using MarbleArena;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace Tests
{
    /// <summary>
    /// The one game of the test run, made as Program.Main makes it and stepped with RunOneFrame.
    /// Saved settings go to a fresh folder.
    /// </summary>
    static class Harness
    {
        static StarterGame game;

        public static StarterGame Game
        {
            get
            {
                if (game == null)
                {
                    string Data = Path.Combine(Path.GetTempPath(), "marble-tests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Data);
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
                    game = new StarterGame();
                    game.RunOneFrame();
                }
                return game;
            }
        }

        /// <summary>
        /// Steps the game; each step is one update of 1/60 s (the timer is reset first, so a slow
        /// machine does not run extra updates to catch up).
        /// </summary>
        public static void Frames(int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                Game.ResetElapsedTime();
                Game.RunOneFrame();
            }
        }

        /// <summary>Steps until the condition holds; fails after Limit frames.</summary>
        public static void Until(Func<bool> Condition, int Limit = 400)
        {
            for (int i = 0; i < Limit && !Condition(); i++)
            {
                Frames(1);
            }
            Assert.True(Condition(), "not reached in " + Limit + " frames");
        }

        /// <summary>
        /// Makes a screen as the game does (pad one primary, every pad released) and waits until
        /// its page is up and the player has control.
        /// </summary>
        public static T Open<T>(Func<T> Make) where T : GameScreen
        {
            Frames(1);
            StarterGame.PrimaryPlayer = Microsoft.Xna.Framework.PlayerIndex.One;
            for (int i = 0; i < 4; i++)
            {
                Pads.Hold(i);
            }
            T Screen = Make();
            Game.ActiveScreen = Screen;
            Settle();
            return Screen;
        }

        /// <summary>Opens a level to play, as the menus do, once the player has control.</summary>
        public static void Play(int Level, bool Practice = false)
        {
            Open(() =>
            {
                Game.IsPracticing = Practice;
                Game.LoadLevel(Level, false);
                return new GamePlayScreen();
            });
            Frames(1);
        }

        /// <summary>Puts a scene object at a position with a velocity.</summary>
        public static void Place(string Name, Microsoft.Xna.Framework.Vector3 Position, Microsoft.Xna.Framework.Vector3 Velocity = default)
        {
            SynapseGaming.LightingSystem.Rendering.SceneObject Object = Game.GetSceneObject(Name);
            Microsoft.Xna.Framework.Matrix World = Object.World;
            World.Translation = Position;
            Object.World = World;
            Object.CollisionMove.Velocity = Velocity;
        }

        /// <summary>Waits out the intro and the fade so the player has control.</summary>
        public static void Settle()
        {
            Until(() => !Game.HasNoControl() && Game.QuePage == "", 600);
        }

        /// <summary>
        /// Whether the game closes while the action runs; then it is brought back (content
        /// loaded again, the platform's exit undone) so the test run goes on.
        /// </summary>
        public static bool Exits(Action Act)
        {
            bool Closed = false;
            EventHandler<Microsoft.Xna.Framework.ExitingEventArgs> Handler = (Sender, Args) => Closed = true;
            Game.Exiting += Handler;
            Act();
            Frames(1);
            Game.Exiting -= Handler;
            object Platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            Platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Platform, 0);
            if (Closed)
            {
                typeof(StarterGame).GetMethod("LoadContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null);
            }
            return Closed;
        }

        /// <summary>
        /// Leaves a practice level's end page with the button; the title menu comes back with
        /// Practice selected (its fourth item with no save in a trial).
        /// </summary>
        public static void LeavePracticeToTheMenu(Microsoft.Xna.Framework.Input.Buttons Button)
        {
            Settle();
            Pads.Tap(0, Button);
            Until(() => Game.ActiveScreen is TitleMenuScreen && !Game.HasNoControl());
            Assert.True(Game.XULBase.GetWidget("Cursor3").Visible);
            Game.IsPracticing = false;
        }

        public static string Label(string Name)
        {
            return ((XUL.XULLabelWidget)Game.XULBase.GetWidget(Name)).Label;
        }

        public static string Variable(string Name)
        {
            return Game.XULBase.Variable[Name].String;
        }
    }
}
