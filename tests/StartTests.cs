/*
 * Checks the start-up screens, settings persistence, the Adler-32 helper, editor level loading and
 * the frame-rate counter. The logo test follows the screen timer: the logo is still up at 252
 * frames and the title arrives within 200 more. Setting QuePage swaps the XUL page, which replaces
 * the widget set. Settings are stored as a binary file in isolated storage. The tests write that
 * file directly to see how loading copes with unexpected content.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using MarbleArena;
using Microsoft.Xna.Framework.Input;
using MiscUtil.Checksum;
using Xunit;
using static Tests.Harness;
using static Tests.Pads;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoPageThenTitlePageAfter300Frames()
        {
            Game.ActiveScreen = new LogoScreen();
            Frames(2);
            Assert.True(Game.XULBase.GetWidget("IsTrial").Visible);
            Assert.Null(Game.XULBase.GetWidget("HealthBar"));
            // The logo has been up for 252 frames by now, so it must still be showing. Within 200
            // more frames it gives way to the title.
            Frames(250);
            Assert.IsType<LogoScreen>(Game.ActiveScreen);
            Until(() => Game.ActiveScreen is TitleScreen, 200);
            Frames(2);
            Assert.Equal("Skill: Level " + Game.Settings.HighestLevel, Variable("HighScore"));
            // Queuing the play page swaps the widget tree: HealthBar appears and the logo's
            // IsTrial widget is gone.
            Game.QuePage = StarterGame.XULLanguage + "PlayScreen.xml";
            Frames(1);
            Assert.NotNull(Game.XULBase.GetWidget("HealthBar"));
            Assert.Null(Game.XULBase.GetWidget("IsTrial"));
            Open(() => new LogoScreen());
            // B on a non-primary pad skips the logo within 60 frames.
            Tap(1, Buttons.B);
            Until(() => Game.ActiveScreen is TitleScreen, 60);
        }

        [Fact]
        public void SettingsRoundTripAndAnotherVersionKeepsTheCurrentValues()
        {
            Frames(1);
            Settings Saved = new Settings { MusicVolume = 0.3f, SFXVolume = 0.7f, HighestLevel = 9, SaveLevel = 4, SaveRetries = 6, CompletionRetries = 12 };
            Assert.True(Saved.SaveSettings());
            Settings Loaded = new Settings();
            Assert.True(Loaded.LoadSettings());
            Assert.Equal(new object[] { 0.3f, 0.7f, 9, 4, 6, 12 }, new object[] { Loaded.MusicVolume, Loaded.SFXVolume, Loaded.HighestLevel, Loaded.SaveLevel, Loaded.SaveRetries, Loaded.CompletionRetries });

            // Overwrites the stored file with only an int 1 and a float. Loading still returns
            // true and leaves the values loaded before unchanged.
            using (IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryWriter Writer = new BinaryWriter(Store.OpenFile(Settings.SettingFile, FileMode.Create)))
            {
                Writer.Write(1);
                Writer.Write(0.1f);
            }
            Assert.True(Loaded.LoadSettings());
            Assert.Equal(0.3f, Loaded.MusicVolume);
            Assert.Equal(9, Loaded.HighestLevel);
            // Writes a fresh Settings back, so later tests start from its default values rather
            // than the ones above.
            new Settings().SaveSettings();
        }

        [Fact]
        public void Adler32OfAnArrayARangeAStreamAndAFile()
        {
            byte[] Data = Encoding.ASCII.GetBytes("Wikipedia");
            // The checksum uses 1 as the standard Adler-32 starting value. The range overload
            // reads 9 bytes from offset 1, skipping the brackets.
            const int Expected = 0x11E60398;
            Assert.Equal(Expected, Adler32.ComputeChecksum(1, Data));
            Assert.Equal(Expected, Adler32.ComputeChecksum(1, Encoding.ASCII.GetBytes("[Wikipedia]"), 1, 9));
            Assert.Equal(Expected, Adler32.ComputeChecksum(new MemoryStream(Data)));
            string Path = System.IO.Path.GetTempFileName();
            File.WriteAllBytes(Path, Data);
            Assert.Equal(Expected, Adler32.ComputeChecksum(Path));
            File.Delete(Path);
            // Passing one result back in as the start value continues the sum. 7000 and then 13000
            // zero bytes must equal 20000 in one pass.
            Assert.Equal(Adler32.ComputeChecksum(1, new byte[20000]), Adler32.ComputeChecksum(Adler32.ComputeChecksum(1, new byte[7000]), new byte[13000]));
            Assert.Throws<ArgumentNullException>(() => Adler32.ComputeChecksum(1, null));
        }

        [Fact]
        public void LoadForEditingReportsWhetherTheLevelExists()
        {
            Assert.True(Game.LoadForEditing(1));
            Assert.NotNull(Game.GetSceneObject("You"));
            Assert.Equal(1, Game.CurrentLevel);
            // A level that doesn't exist returns false and leaves the scene without the player.
            Assert.False(Game.LoadForEditing(99));
            Assert.Null(Game.GetSceneObject("You"));
        }

        [Fact]
        public void FpsComponentDrawsAndCountsFrames()
        {
            DebugComponents.FPSComponent Fps = new DebugComponents.FPSComponent(Game);
            Game.Components.Add(Fps);
            try
            {
                Frames(90);
                // The rate is held in a private field, so it is read by reflection. After 90
                // frames it is expected to be 60, give or take one.
                int Rate = (int)typeof(DebugComponents.FPSComponent).GetField("frameRate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Fps);
                Assert.InRange(Rate, 59, 61);
            }
            finally
            {
                // The counter is removed even on failure, so it doesn't keep running in later
                // tests.
                Game.Components.Remove(Fps);
            }
        }
    }
}
