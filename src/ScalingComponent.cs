/*
 * Grows or shrinks its parent scene object on each update by compounding a scale factor onto the
 * object's world matrix. ScalePercent is saved under the key "ScaleRate", which both serialization
 * methods must share.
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
    class ScalingComponent : BaseComponent<ISceneEntity>, IFullSerializable
    {

        public float ScalePercent { get; set; }

        Vector3 Target = Vector3.Zero;


        public ScalingComponent()
        {
            ScalePercent = 100.0f;
        }


        public override void OnUpdate(GameTime gametime)
        {
            // A value of 100 means no change; 101 gives 1.01.
            float Scale = ScalePercent / 100.0f;
            if (StarterGame.GetGame().IsMultiplayer == true)
            {
                if ((StarterGame.GetGame().Frame % 4) != 0)
                    return;
                // Squaring here and once more below makes the multiplayer factor Scale to the
                // fourth power, which makes up for updating only one frame in four.
                Scale *= Scale;
            }

            // Scaling is applied only on even frames and stops once the game's frame count reaches
            // 5000.
            if (StarterGame.GetGame().Frame < 5000 && (StarterGame.GetGame().Frame % 2 == 0))
            {
                Scale *= Scale;
                // Multiplying on the left scales in the object's local space and compounds over
                // time: with 1.01, each applied step multiplies the size by 1.0201 in single
                // player and by about 1.0406 in multiplayer.
                ParentObject.World =  Matrix.CreateScale(Scale) * ParentObject.World;
            }

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            float f = this.ScalePercent;
            SerializationHelper.SerializeFieldOrEnum<float>(ref f, info, "ScaleRate");
        }

        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            float f = 0.0f;
            SerializationHelper.DeserializeField<float>(ref f, info, "ScaleRate", true);
            this.ScalePercent = f;

        }
    }
}
