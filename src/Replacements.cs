/*
 * Scene components that run on each update of the entity they are attached to: spin, AI steering
 * force, destruction flag, sound emitter tracking and timed acceleration. Only AIComponent writes
 * and reads fields in its serialization hooks; the other components leave them empty. AIComponent
 * and AccelerationComponent push through CollisionMove at a point 1.9 units above the object's
 * position. DamageComponent and the AI growth in multiplayer read flags from StarterGame.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Runtime.Serialization;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Serialization;

namespace MarbleArena
{
    /// <summary>
    /// Turns the parent about Y at 4 radians per second of frame time; e.g. at 60 updates per
    /// second that is about 0.067 rad per update, applied before the current World transform.
    /// </summary>
    [Serializable]
    class SpinComponent : BaseComponent<ISceneEntity>, IFullSerializable, ISerializable
    {

        public override void OnUpdate(GameTime gametime)
        {
            float elapsed = (float)gametime.ElapsedGameTime.TotalSeconds;

            float speed = elapsed * 4;

            Matrix Spin = Matrix.CreateRotationY( speed );
            ParentObject.World = Spin * ParentObject.World;
        }


        #region IFullSerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context) { }

        public void SetObjectData(SerializationInfo info, StreamingContext context) { }

        #endregion

    }

    [Serializable]
    class AIComponent : BaseComponent<ISceneEntity>, IFullSerializable, ISerializable
    {
        /// <summary>
        /// Updates left until the next target lookup; it starts at 0, so the first update looks the
        /// target up at once.
        /// </summary>
        private int TargetUpdate;

        public float AIPower { get; set; }                
        /// <summary>
        /// Updates between lookups; 0 means a lookup every update, because the countdown stays at
        /// 0.
        /// </summary>
        public int TargetUpdateRate { get; set; }       
        public String TargetName { get; set; }       
        /// <summary>
        /// Last known target position; it is kept when a lookup finds nothing or throws.
        /// </summary>
        private Vector3 Target = Vector3.Zero;

        public AIComponent()
        {
            AIPower = 0.1f;  // default to 0.1 force
            TargetName = "You";
        }

        /// <summary>
        /// Looks the target up by name; a missing object or any exception leaves Target unchanged.
        /// </summary>
        public void UpdateTarget()
        {
            StarterGame Game = StarterGame.GetGame();
            
            try{
                var TargetObject = Game.GetSceneObject(TargetName);
                if(TargetObject==null) return;
                Target = TargetObject.World.Translation; 
            }
            catch{} 
        }

        public override void OnUpdate(GameTime gametime)
        {
            var MySelf = ParentObject as SceneObject;
            if (MySelf == null) return;

            if(TargetUpdate>0) TargetUpdate--;
            if(TargetUpdate==0) 
            {
                UpdateTarget();
                TargetUpdate=TargetUpdateRate;
            }

            // Only the horizontal direction counts, so the push never lifts or presses down.
            var dir = Target - MySelf.World.Translation;
            dir.Y = 0;

            // Straight above or below the target there is no direction, and no push.
            if (dir != Vector3.Zero) dir.Normalize();
           
            if (MySelf.CollisionMove == null) return;
            MySelf.CollisionMove.ApplyWorldForce(MySelf.World.Translation+new Vector3(0,1.9f,0), dir * AIPower);
            // In multiplayer the push grows each update; e.g. 0.1 becomes 0.2 after 500 updates.
            if (StarterGame.GetGame().IsMultiplayer) AIPower += 0.0002f;
        }



        #region IFullSerializable Members
        /// <summary>
        /// Writes the three settings under their property names.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            float  power = AIPower;
            SerializationHelper.SerializeFieldOrEnum<float>(ref power, info, "AIPower");
            int target = TargetUpdateRate;
            SerializationHelper.SerializeFieldOrEnum<int>(ref target, info, "TargetUpdateRate");
            String targetName = TargetName;
            SerializationHelper.SerializeFieldOrEnum<String>(ref targetName, info, "TargetName");
        }

        /// <summary>
        /// A null TargetName after reading falls back to "You".
        /// </summary>
        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            float power = 0;
            int target = 0;
            SerializationHelper.DeserializeField<float>(ref power, info, "AIPower", true);
            AIPower = power;

            SerializationHelper.DeserializeField<int>(ref target, info, "TargetUpdateRate", true);
            TargetUpdateRate = target;

            String targetName = "";
            SerializationHelper.DeserializeField<String>(ref targetName, info, "TargetName", true);
            TargetName = targetName; 
            if(TargetName == null) TargetName = "You";

        }
        #endregion
    }

    /// <summary>
    /// Latches IsDestroyed once health reaches 0 or the object drops below GroundPosition; the
    /// early return makes the Fall cue play only once.
    /// </summary>
    [Serializable]
    class DamageComponent : BaseComponent<ISceneEntity>, IFullSerializable, ISerializable
    {
        public DamageComponent()
        {
            Health = 100f;
        }

        public float Health { get; set; }
        public bool IsDestroyed { get; set; }

        #region IFullSerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context) { }

        public void SetObjectData(SerializationInfo info, StreamingContext context) { }

        #endregion

        public override void OnUpdate(GameTime gametime)
        {
            if (IsDestroyed) return;

            if (Health <= 0) IsDestroyed = true;

            if (ParentObject.World.Translation.Y < StarterGame.GetGame().GroundPosition)
            {
                IsDestroyed = true;
                StarterGame.GetGame().Audio.PlayCue("Fall");
            }
            base.OnUpdate(gametime);
        }
    }

    [Serializable]
    class AudioComponent : BaseComponent<ISceneEntity>, IFullSerializable, ISerializable
    {
        /// <summary>
        /// Follows the parent's position each update; SFI is not assigned in this class.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.AudioEmitter Emitter;
        public Microsoft.Xna.Framework.Audio.SoundEffectInstance SFI;

        public AudioComponent()
        {
            Emitter = new Microsoft.Xna.Framework.Audio.AudioEmitter();
        }

        public override void OnUpdate(GameTime gametime)
        {
            Emitter.Position = this.ParentObject.World.Translation;
            base.OnUpdate(gametime);
        }




        #region IFullSerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context) { }

        public void SetObjectData(SerializationInfo info, StreamingContext context) { }

        #endregion
    }

    [Serializable]
    class AccelerationComponent : BaseComponent<ISceneEntity>, IFullSerializable, ISerializable
    {
        /// <summary>
        /// Force is pushed for ActiveTime updates, e.g. 30 gives 30 pushes; TimeOut counts down on
        /// its own, and LastAccelerator is not read here.
        /// </summary>
        public Vector3 Force = new Vector3();
        public int TimeOut = 0;
        public int ActiveTime = 0;
        public SceneObject LastAccelerator = null;

        public AccelerationComponent()
        {
        }


        public override void OnUpdate(GameTime gametime)
        {
            var MySelf   = ParentObject as SceneObject;
            if (MySelf == null) return;

            if (ActiveTime > 0)
            {
                if (MySelf.CollisionMove != null)
                    MySelf.CollisionMove.ApplyWorldForce(MySelf.World.Translation + new Vector3(0, 1.9f, 0), Force);

                ActiveTime --;
            }

            if (TimeOut > 0)  TimeOut--;

            base.OnUpdate(gametime);
        }

        #region IFullSerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context) { }

        public void SetObjectData(SerializationInfo info, StreamingContext context) { }
        #endregion
    }
}
