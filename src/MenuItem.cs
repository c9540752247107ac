using System;
using XUL;

namespace MarbleArena
{
    /// <summary>
    /// This is an actual item that is shown in the current menu
    /// </summary>
    public class MenuItem
    {
        public GetString GetString; //Function that returns the text that displays next to this menu item
        public Operation OnLeft;    //What happens when we go left on this item
        public Operation OnRight;   //What happens when we go right on this item
        public Operation OnActivate; //When we "activate" the menu item eg with a key
        /// <summary>
        /// The constructor never sets this, so it stays null until a caller assigns it.
        /// </summary>
        public XULString XULName;
        /// <summary>
        /// Starts true for every new item, since the constructor leaves it untouched.
        /// </summary>
        public bool AudioOn = true;
        

        /// <summary>
        /// Creates a new menu item to store in an array of menu items
        /// </summary>
        /// <param name="TextFunction">Function that returns the text that displays next to this menu item</param>
        /// <param name="OnLeft">What happens when we go left on this item</param>
        /// <param name="OnRight">What happens when we go right on this item</param>
        /// <param name="OnActivate">What happens when we activate this item</param>
        public MenuItem(GetString TextFunction, Operation OnLeft, Operation OnRight, Operation OnActivate)
        {
            // The parameters share the field names, so "this." is what makes these assignments
            // reach the fields rather than the parameters themselves.
            this.GetString = TextFunction;
            this.OnLeft = OnLeft;
            this.OnRight = OnRight;
            this.OnActivate = OnActivate;
        }
    }

    /// <summary>
    /// Makes it so we can return text from operations.
    /// </summary>
    /// <returns>String that represents some data about the world</returns>
    public delegate string GetString();
    /// <summary>
    /// Takes nothing and returns nothing, so every menu action works through its own captured
    /// state.
    /// </summary>
    public delegate void Operation();
}
