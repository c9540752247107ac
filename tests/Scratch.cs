using System;
using System.Diagnostics;
using MarbleArena;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using static Tests.Harness;

namespace Tests
{
    public class Scratch
    {
        readonly ITestOutputHelper Out;
        public Scratch(ITestOutputHelper o) { Out = o; }
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")] static extern void SDL_ShowWindow(IntPtr w);
        static bool shown;
        static void Shot(string n) { if (!shown) { SDL_ShowWindow(Game.Window.Handle); shown = true; Frames(3); } Process.Start("bash", "-c \"xwd -root -silent | convert xwd:- /tmp/" + n + ".png\"").WaitForExit(); }

        [Fact]
        public void Fields()
        {
            foreach (var f in typeof(Microsoft.Xna.Framework.Game).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)) Out.WriteLine("G " + f.Name + " " + f.FieldType);
            var p = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Game);
            foreach (var f in p.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)) Out.WriteLine("P " + f.Name + " " + f.FieldType);
        }

        [Fact]
        public void Explore()
        {
            Frames(3);
            Game.ActiveScreen = new TitleMenuScreen();
            Frames(40);
            Shot("menu");
            Game.LoadLevel(1, false);
            Game.ActiveScreen = new GamePlayScreen();
            Settle();
            Shot("level1");
            var you = Game.GetSceneObject("You");
            Out.WriteLine("you " + you.World.Translation + " screen " + Game.ActiveScreen.GetType().Name + " thread " + Environment.CurrentManagedThreadId);
            Pads.Hold(0, 0f, 1f);
            Out.WriteLine("pad " + GamePad.GetState(0).IsConnected + " " + GamePad.GetState(0).ThumbSticks.Left + " " + GamePad.GetState(3).IsConnected);
            Frames(60);
            Pads.Hold(0);
            Out.WriteLine("you " + you.World.Translation);
            Out.WriteLine("e0 " + Game.GetSceneObject("Enemy0").World.Translation);
            Out.WriteLine("spike " + Game.GetSceneObject("SpikeBall").World.Translation);
            Out.WriteLine("time " + Variable("Time") + " health " + Variable("Health") + " note " + Variable("StartNote") + "/" + Variable("LevelNote"));
            Shot("level1b");
        }
    }
}
