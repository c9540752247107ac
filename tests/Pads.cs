using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;
using static Tests.Harness;

namespace Tests
{
    /// <summary>
    /// Four virtual game controllers made through SDL, which MonoGame reads as pads one to four,
    /// so the game's own GamePad.GetState calls see what a test holds.
    /// </summary>
    static class Pads
    {
        const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int Type, int Axes, int Buttons, int Hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int Index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr Joystick, int Axis, short Value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr Joystick, int Button, byte Value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();
        [DllImport(Sdl)] static extern int SDL_PushEvent(byte[] Event);

        static readonly Buttons[] Order = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        static IntPtr[] Handles;

        static void Attach()
        {
            if (Handles != null)
            {
                return;
            }
            Handles = new IntPtr[4];
            for (int i = 0; i < 4; i++)
            {
                Handles[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, Order.Length, 0));
            }
            Pump();
        }

        /// <summary>Lets MonoGame take SDL's device and input events, as its run loop does.</summary>
        static void Pump()
        {
            object Platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            Platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Platform, null);
            SDL_JoystickUpdate();
        }

        /// <summary>Holds the given buttons (the others released) and the left stick on one pad.</summary>
        public static void Hold(int Player, float StickX, float StickY, params Buttons[] Held)
        {
            Attach();
            for (int i = 0; i < Order.Length; i++)
            {
                SDL_JoystickSetVirtualButton(Handles[Player], i, (byte)(Array.IndexOf(Held, Order[i]) >= 0 ? 1 : 0));
            }
            SDL_JoystickSetVirtualAxis(Handles[Player], 0, (short)(StickX * 32767));
            SDL_JoystickSetVirtualAxis(Handles[Player], 1, (short)(-StickY * 32767));
            SDL_JoystickSetVirtualAxis(Handles[Player], 4, (short)(Array.IndexOf(Held, Buttons.LeftTrigger) >= 0 ? 32767 : 0));
            SDL_JoystickSetVirtualAxis(Handles[Player], 5, (short)(Array.IndexOf(Held, Buttons.RightTrigger) >= 0 ? 32767 : 0));
            Pump();
        }

        public static void Hold(int Player, params Buttons[] Held)
        {
            Hold(Player, 0f, 0f, Held);
        }

        /// <summary>Presses or releases a key (an SDL key code).</summary>
        public static void Key(int Code, bool Down)
        {
            byte[] Event = new byte[56];
            BitConverter.GetBytes(Down ? 0x300 : 0x301).CopyTo(Event, 0);
            Event[12] = (byte)(Down ? 1 : 0);
            BitConverter.GetBytes(Code).CopyTo(Event, 20);
            SDL_PushEvent(Event);
            Pump();
        }

        /// <summary>Presses and releases a key, a frame each.</summary>
        public static void Key(int Code)
        {
            Key(Code, true);
            Frames(1);
            Key(Code, false);
            Frames(1);
        }

        /// <summary>Presses and releases buttons on one pad, a frame each.</summary>
        public static void Tap(int Player, params Buttons[] Pressed)
        {
            Hold(Player, Pressed);
            Frames(1);
            Hold(Player);
            Frames(1);
        }
    }
}
