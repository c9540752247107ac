/*
 * Runs a vertical menu on the XUL page. Items added through AddMenuItem carry a caption and action
 * callbacks. Each update writes the captions into widgets named Text0, Text1 and so on, pulses the
 * selected one, shows only its cursor and then handles input. Up and down wrap the selection,
 * confirm runs the item's activate action, left and right adjust the item and mark the screen
 * modified, and Back or B runs ExitOperation. SaveChanges is the hook for storing edits, called on
 * exit or when the first item is confirmed after a change.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace MarbleArena
{

    public class SelectionScreen : ScreenBase
    {
        /// <summary>
        /// Set by any left or right change; it decides whether SaveChanges runs.
        /// </summary>
        public bool Modified = false;
        protected int MenuSelection = 0;
        int LastMenuPosition = 0;
        /// <summary>
        /// Phase in radians for the selection pulse, kept within 0 to 2π.
        /// </summary>
        float Highlight = 0;

        public delegate void Operation();
        public Operation ExitOperation = null;

        protected List<MenuItem> MenuItems = new List<MenuItem>();

        public SelectionScreen()
            : base()
        {
            ExitOperation = null;

            UpdateStatus();
        }

        /// <summary>
        /// The caption is fixed when the item is added. OnActivate is called without a null check,
        /// so it must not be null.
        /// </summary>
        public MenuItem AddMenuItem(String Caption, Operation OnActivate)
        {
            MenuItem Item = new MenuItem(
                delegate()
                {
                    return Caption;
                },
                null,
                null,
                delegate
                {
                    OnActivate();
                });

            MenuItems.Add(Item);

            return Item;
        }

        /// <summary>
        /// The caption callback runs on every update, so text that changes, such as a setting's
        /// value, stays current.
        /// </summary>
        public MenuItem AddMenuItem(GetString GetCaption, Operation OnActivate)
        {
            MenuItem Item = new MenuItem(
                delegate()
                {
                    return GetCaption();
                },
                null,
                null,
                delegate
                {
                    OnActivate();
                });

            MenuItems.Add(Item);

            return Item;
        }

        /// <summary>
        /// Left, right and activate are each wrapped with a null check, so any of them may be null.
        /// </summary>
        public MenuItem AddMenuItem(GetString GetCaption, Operation OnLeft, Operation OnRight, Operation OnActivate = null)
        {
            MenuItem Item = new MenuItem(
                delegate()
                {
                    return GetCaption();
                },
                delegate
                {
                    if (OnLeft != null) OnLeft();
                },
                delegate
                {
                    if (OnRight != null) OnRight();
                },
                delegate
                {
                    if (OnActivate != null) OnActivate();
                });

            MenuItems.Add(Item);

            return Item;
        }

        public MenuItem AddMenuItem(String Caption, Operation OnLeft, Operation OnRight, Operation OnActivate)
        {
            MenuItem Item = new MenuItem(
                 delegate()
                 {
                     return Caption;
                 },
                delegate
                {
                    if (OnLeft != null) OnLeft();
                },
                delegate
                {
                    if (OnRight != null) OnRight();
                },
                delegate
                {
                    if (OnActivate != null) OnActivate();
                });

            MenuItems.Add(Item);

            return Item;
        }

        /// <summary>
        /// Scales by ten and shows no fraction, so 0.5 gives "5".
        /// </summary>
        public string FloatToIntString(float Value)
        {
            return String.Format("{0:0}", Value * 10.0f);
        }

        /// <summary>
        /// Shows one decimal place, so 2 gives "2.0".
        /// </summary>
        public string FloatToString(float Value)
        {
            return String.Format("{0:0.0}", Value);
        }

        public virtual void SaveChanges()
        {

        }

        public override void Update()
        {
            Highlight += 0.1f;
            if (Highlight > MathHelper.TwoPi)
            {
                Highlight -= MathHelper.TwoPi;
            }

            int i = 0;
            foreach(MenuItem Entry in MenuItems)
            {
                // Widgets are matched by list position, so the page needs Text and Cursor widgets
                // numbered from 0; where a widget is missing, that part is skipped for the item.
                XUL.XULLabelWidget Text = Game.XULBase.GetWidget("Text" + i.ToString()) as XUL.XULLabelWidget;
                if (Text != null)
                {
                    Text.Label = Entry.GetString();
                    Text.Color = new Color(230, 230, 230);

                    if (i == MenuSelection)
                    {
                        // At Highlight 0 the cosine is 1 and Pulse is 25, which lifts the base 230
                        // to 255 at the peak of the cycle.
                        byte Pulse = (byte)(Math.Cos(Highlight) * 30.0f - 30.0f + 25);
                        Text.Color.R += Pulse;
                        Text.Color.G += Pulse;
                        Text.Color.B += Pulse;
                    }
                }

                XUL.XULWidget Cursor = Game.XULBase.GetWidget("Cursor" + i.ToString());
                if (Cursor != null)
                {
                    Cursor.Visible = (i == MenuSelection);
                }

                i++;
            }

            UpdateCursor();

            if (StarterGame.GetGame().HasNoControl()) return;

            if (NewUp)
            {
                MenuSelection--;
                Game.Audio.PlayCue("MenuClick");
                // Selection wraps at both ends: with 4 items, up from 0 goes to 3 and down from 3
                // goes to 0.
                if (MenuSelection < 0)
                {
                    MenuSelection = MenuItems.Count - 1;
                }
            }
            if (NewDown)
            {
                MenuSelection++;
                Game.Audio.PlayCue("MenuClick");
                if (MenuSelection == MenuItems.Count)
                {
                    MenuSelection = 0;
                }
            }

            UpdateStatus();

            // Guards the index before it is used. This matters when the list is empty, since the
            // wrap above then yields -1 or 1.
            if (MenuSelection < 0 || MenuSelection >= MenuItems.Count)
            {
                return;
            }

            MenuItem Item = MenuItems[MenuSelection];
            if (Item == null) return;

            // Confirm takes priority and returns, so left, right and back are ignored on any
            // update where an item was activated.
            if (Item != null && NewNext && Item.OnActivate != null)
            {
                if (Item.AudioOn) { Game.Audio.PlayCue("MenuActivate"); }
                Item.OnActivate();

                // Confirming the first item also saves pending changes.
                if (MenuSelection == 0 && Modified)
                {
                    SaveChanges();
                }
                return;
            }

            if (NewLeft && Item != null && Item.OnLeft != null)
            {
                Item.OnLeft();
                Modified = true;
            }
            if (NewRight && Item != null && Item.OnRight != null)
            {
                Item.OnRight();
                Modified = true;
            }

            if (NewBack || NewB)
            {
                // Back and B both leave: ExitOperation runs first, then any pending changes are
                // saved.
                if (MenuItems.Count > 0 && ExitOperation != null)
                {
                    ExitOperation();
                }

                if (Modified)
                {
                    SaveChanges();
                }
            }

            UpdateCursor();
        }

        void UpdateCursor()
        {
            LastMenuPosition = MenuSelection;
        }

        void UpdateStatus()
        {

        }

        String BoolString(bool Value)
        {
            if (Value) { return "On"; }
            return "Off";
        }

        public override void Draw()
        {

        }

        public override void NextScreen()
        {

        }

    }

}
