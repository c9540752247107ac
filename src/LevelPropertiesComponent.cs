/*
 * Holds a level's timer, notes and trial flag as a scene component and copies them into the
 * running game. SetObjectData pushes each loaded value into StarterGame while the level is being
 * deserialized, and attaching to a parent object records that object's height as the ground level.
 * The keys written by GetObjectData must match the keys read back by SetObjectData.
 */
using System;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Serialization;
using System.Runtime.Serialization;
using SynapseGaming.LightingSystem.Rendering;


namespace MarbleArena
{
    [Serializable()]
    class LevelPropertiesComponent : BaseComponent<ISceneEntity>, IFullSerializable
    {

        public int TimerSeconds { get; set; }
        public string LevelComment { get; set; }
        public bool BugWithTrial { get; set; }
        public string TrialComment { get; set; }
        public string LevelName { get; set; }

        Vector3 Target = Vector3.Zero;


        public LevelPropertiesComponent()
        {
            // Default used until level data has been loaded.
            TimerSeconds = 40;
        }


        /// <summary>
        /// Nothing is done per frame; the values only matter at load and attach time.
        /// </summary>
        public override void OnUpdate(GameTime gametime)
        {
        }


        public override void OnAddedToParentObject()
        {
            StarterGame Game = StarterGame.GetGame();
            // The Y of the parent's world translation becomes the game's ground height, so where
            // the entity is placed in the level sets it.
            Game.GroundPosition = ParentObject.World.Translation.Y;
            base.OnAddedToParentObject();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int i = this.TimerSeconds;
            SerializationHelper.SerializeFieldOrEnum<int>(ref i, info, "TimerSeconds");

            string s = this.LevelComment;
            SerializationHelper.SerializeFieldOrEnum<string>(ref s, info, "LevelComment");

            s = this.TrialComment;
            SerializationHelper.SerializeFieldOrEnum<string>(ref s, info, "TrialComment");

            s = this.LevelName;
            SerializationHelper.SerializeFieldOrEnum<string>(ref s, info, "LevelName");

            bool b = this.BugWithTrial;
            SerializationHelper.SerializeFieldOrEnum<bool>(ref b, info, "BugWithTrial");

        }

        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            StarterGame Game = StarterGame.GetGame();
            int i = 0;
            SerializationHelper.DeserializeField<int>(ref i, info, "TimerSeconds", true);
            this.TimerSeconds = i;
            // TimeRemaining is sixty times TimerSeconds; the default of 40 gives 2400.
            Game.TimeRemaining = this.TimerSeconds * 60;

            // One string variable is reused for all three text fields, with each DeserializeField
            // call overwriting it in turn.
            string s = "";
            SerializationHelper.DeserializeField<string>(ref s, info, "LevelComment", true);
            this.LevelComment = s;
            Game.LevelNote.String = this.LevelComment;

            SerializationHelper.DeserializeField<string>(ref s, info, "TrialComment", true);
            this.TrialComment = s;

            SerializationHelper.DeserializeField<string>(ref s, info, "LevelName", true);
            this.LevelName = s;

            bool b = false;
            SerializationHelper.DeserializeField<bool>(ref b, info, "BugWithTrial", true);
            this.BugWithTrial = b;
            // The trial flag goes both to this component and straight to the game.
            Game.BugWithTrial = b;

        }
    }
}
