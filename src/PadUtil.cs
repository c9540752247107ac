/*
 * Turns one pad's raw state into edge flags. Each update compares the new reading with the one
 * kept from the previous update, so a flag is true only on the update where a button goes down.
 * D-pad directions also fire from the left stick, and NewNext folds A and Start into one confirm
 * press. ScreenBase builds one of these per pad index and is itself one for the primary player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace MarbleArena
{
    public class PadUtil : GameScreen
    {
        /// <summary>
        /// Cast to PlayerIndex on every read, so it must lie in 0 to 3.
        /// </summary>
        public int PlayerID;

        public bool NewRShoulder;
        public bool NewLShoulder;
        public bool NewX;
        public bool NewB;
        public bool NewY;
        public bool NewA;
        public bool NewStart;
        public bool NewBack;
        public bool NewNext;
        public bool NewUp;
        public bool NewDown;
        public bool NewLeft;
        public bool NewRight;

        /// <summary>
        /// The starting state is read from this pad, so a button already held is not new on the
        /// first update.
        /// </summary>
        protected GamePadState LastPad;

        public PadUtil(int PlayerID)
        {
            this.PlayerID = PlayerID;
            LastPad = GamePad.GetState((PlayerIndex)PlayerID);
        }

        public override void UpdateControls()
        {
            GamePadState Pad = GamePad.GetState((PlayerIndex)PlayerID);

            NewRShoulder = Pad.Buttons.RightShoulder == ButtonState.Pressed && LastPad.Buttons.RightShoulder != ButtonState.Pressed;

            NewLShoulder = Pad.Buttons.LeftShoulder == ButtonState.Pressed && LastPad.Buttons.LeftShoulder != ButtonState.Pressed;

            NewX = Pad.Buttons.X == ButtonState.Pressed && LastPad.Buttons.X != ButtonState.Pressed;

            NewB = Pad.Buttons.B == ButtonState.Pressed && LastPad.Buttons.B != ButtonState.Pressed;

            NewY = Pad.Buttons.Y == ButtonState.Pressed && LastPad.Buttons.Y != ButtonState.Pressed;

            NewA = Pad.Buttons.A == ButtonState.Pressed && LastPad.Buttons.A != ButtonState.Pressed;

            NewStart = Pad.Buttons.Start == ButtonState.Pressed && LastPad.Buttons.Start != ButtonState.Pressed;

            // A push past 0.7 on an axis counts as a d-pad press, and fires again only after the
            // stick comes back inside 0.7.
            float StickThreshold = 0.7f;

            // A direction is new if either the d-pad went down or the stick crossed the threshold
            // on this update. For example, stick X moving from 0.5 to 0.8 sets NewRight, and a
            // further move to 0.9 does not.
            NewLeft = Pad.IsButtonDown(Buttons.DPadLeft) && !LastPad.IsButtonDown(Buttons.DPadLeft);
            NewLeft |= Pad.ThumbSticks.Left.X < -StickThreshold && !(LastPad.ThumbSticks.Left.X < -StickThreshold);

            NewRight = Pad.IsButtonDown(Buttons.DPadRight) && !LastPad.IsButtonDown(Buttons.DPadRight);
            NewRight |= Pad.ThumbSticks.Left.X > StickThreshold && !(LastPad.ThumbSticks.Left.X > StickThreshold);

            NewUp = Pad.IsButtonDown(Buttons.DPadUp) && !LastPad.IsButtonDown(Buttons.DPadUp);
            NewUp |= Pad.ThumbSticks.Left.Y > StickThreshold && !(LastPad.ThumbSticks.Left.Y > StickThreshold);

            NewDown = Pad.IsButtonDown(Buttons.DPadDown) && !LastPad.IsButtonDown(Buttons.DPadDown);
            NewDown |= Pad.ThumbSticks.Left.Y < -StickThreshold && !(LastPad.ThumbSticks.Left.Y < -StickThreshold);

            NewBack = Pad.Buttons.Back == ButtonState.Pressed && LastPad.Buttons.Back != ButtonState.Pressed;

            // Screens that read NewNext accept either A or Start as confirm.
            NewNext = NewA || NewStart;

            // The next update compares against this reading; the inherited GamePadState and
            // LastGamePad fields play no part in these flags.
            LastPad = Pad;
        }

    }
}
