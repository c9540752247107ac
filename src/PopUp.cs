/*
 * A yes/no prompt that holds two callbacks and runs one of them when A or B is newly pressed on
 * the primary pad.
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
    public class PopUp : GameScreen
    {
        public bool IsActive;

        SelectionScreen.Operation YesAction;
        SelectionScreen.Operation NoAction;

        public PopUp(SelectionScreen.Operation YesAction, SelectionScreen.Operation NoAction)
        {
            this.YesAction = YesAction;
            this.NoAction = NoAction;
        }

        public override void Update(bool Paused)
        {
            // A is tested first and returns, so if A and B go down on the same update only
            // YesAction runs.
            if (
                    (
                     GamePadState.Buttons.A == ButtonState.Pressed &&
                      LastGamePad.Buttons.A == ButtonState.Released
                    )
               )
            {
                YesAction();
                return;
            }

            if (
                   (
                    GamePadState.Buttons.B == ButtonState.Pressed &&
                     LastGamePad.Buttons.B == ButtonState.Released
                   )
               )
            {
                NoAction();
                return;
            }

            // Reached only when neither button fired; the base Update does nothing.
            base.Update(Paused);
        }

    }

}
