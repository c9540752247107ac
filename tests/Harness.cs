using System;
using System.IO;
using System.Reflection;
using MarbleArena;
using Microsoft.Xna.Framework.Input;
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

        public static void Frames(int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                Game.RunOneFrame();
            }
        }

        /// <summary>Steps until the condition holds; fails after Limit frames.</summary>
        public static void Until(Func<bool> Condition, int Limit = 400)
        {
            for (int i = 0; i < Limit && !Condition(); i++)
            {
                Game.RunOneFrame();
            }
            Assert.True(Condition(), "not reached in " + Limit + " frames");
        }

        /// <summary>Puts a fresh press of the buttons into a screen's pad fields and updates it.</summary>
        public static void Press(GameScreen Screen, params Buttons[] Pressed)
        {
            Set(Screen, "LastGamePad", new GamePadState());
            Set(Screen, "GamePadState", new GamePadState(Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Vector2.Zero, 0f, 0f, Pressed));
            Screen.Update(false);
        }

        static void Set(GameScreen Screen, string Field, GamePadState Value)
        {
            typeof(GameScreen).GetField(Field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Screen, Value);
        }

        /// <summary>Waits out the intro and the fade so the player has control.</summary>
        public static void Settle()
        {
            Until(() => !Game.HasNoControl() && Game.QuePage == "", 600);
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
