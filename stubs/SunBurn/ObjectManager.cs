// Stand-in for the SunBurn engine's object manager and physics (not served). Objects are spheres
// of radius |World.Right|; an object whose name contains "Map" is the floor, a disc of that radius
// whose top is at its translation's Y. One Update is one plain Newtonian step.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    public class ObjectManager
    {
        const float Gravity = 20f;
        const float RollingDamping = 0.5f;
        const float Restitution = 0.8f;

        internal readonly List<SceneObject> Objects = new List<SceneObject>();

        public bool Find(string Name, bool SearchChildren, out SceneObject Object)
        {
            Object = Objects.FirstOrDefault(Found => Found.Name == Name);
            return Object != null;
        }

        public void Find(List<SceneEntity> Found, ObjectFilter Filter)
        {
            Found.AddRange(Objects);
        }

        public void Submit(SceneObject Object)
        {
            Objects.Add(Object);
        }

        /// <summary>Safe inside a collision callback or a component's update.</summary>
        public void Remove(SceneObject Object)
        {
            Objects.Remove(Object);
        }

        public void Clear()
        {
            Objects.Clear();
        }

        static bool IsFloor(SceneObject Object)
        {
            return Object.Name.Contains("Map");
        }

        /// <summary>The top of the floor disc under the object's centre, or null.</summary>
        static float? FloorTop(SceneObject Object, IEnumerable<SceneObject> Floors)
        {
            Vector3 Position = Object.World.Translation;
            foreach (SceneObject Floor in Floors)
            {
                Vector3 Centre = Floor.World.Translation;
                Vector2 Offset = new Vector2(Position.X - Centre.X, Position.Z - Centre.Z);
                if (Offset.Length() <= Floor.Radius)
                {
                    return Centre.Y;
                }
            }
            return null;
        }

        public void Update(GameTime GameTime)
        {
            float Seconds = (float)GameTime.ElapsedGameTime.TotalSeconds;
            SceneObject[] Snapshot = Objects.ToArray();
            SceneObject[] Floors = Snapshot.Where(IsFloor).ToArray();
            SceneObject[] Solids = Snapshot.Where(Object => Object.CollisionMove != null && !IsFloor(Object)).ToArray();
            // The objects that take part in this step's updates are those updating as it begins.
            SceneObject[] Updating = Snapshot.Where(Object => Object.UpdateType != UpdateType.None).ToArray();

            foreach (SceneObject Object in Solids.Where(Object => Object.CollisionType == CollisionType.Dynamic))
            {
                Move(Object, Floors, Seconds);
            }

            for (int i = 0; i < Solids.Length; i++)
            {
                for (int j = i + 1; j < Solids.Length; j++)
                {
                    Contact(Solids[i], Solids[j]);
                }
            }

            foreach (SceneObject Object in Updating)
            {
                if (!Objects.Contains(Object))
                {
                    continue;
                }
                foreach (BaseComponent Component in Object.Components.Items.ToArray())
                {
                    Component.OnUpdate(GameTime);
                }
            }
        }

        static void Move(SceneObject Object, SceneObject[] Floors, float Seconds)
        {
            CollisionMove Move = Object.CollisionMove;
            float Radius = Object.Radius;
            float? Top = FloorTop(Object, Floors);
            bool Resting = Top.HasValue && Object.World.Translation.Y - Radius <= Top.Value + 0.01f;

            Move.Velocity += Move.Force / Math.Max(Object.Mass, 0.0001f) * Seconds;
            Move.Force = Vector3.Zero;
            if (Resting)
            {
                Move.Velocity.X *= Math.Max(0f, 1f - RollingDamping * Seconds);
                Move.Velocity.Z *= Math.Max(0f, 1f - RollingDamping * Seconds);
            }
            else if (Object.AffectedByGravity)
            {
                Move.Velocity.Y -= Gravity * Seconds;
            }

            Matrix World = Object.World;
            Vector3 Position = World.Translation + Move.Velocity * Seconds;
            World.Translation = Position;
            Object.World = World;

            // Land on the disc, unless the object is already below its top.
            Top = FloorTop(Object, Floors);
            if (Top.HasValue && Position.Y - Radius < Top.Value && Position.Y > Top.Value)
            {
                Position.Y = Top.Value + Radius;
                World.Translation = Position;
                Object.World = World;
                Move.Velocity.Y = Math.Max(0f, Move.Velocity.Y);
            }
        }

        /// <summary>
        /// Overlapping spheres raise both objects' events (a dynamic object as the collider of its
        /// own event, a static one as the collidee), then are separated and bounce by mass.
        /// </summary>
        void Contact(SceneObject A, SceneObject B)
        {
            if (A.CollisionType != CollisionType.Dynamic && B.CollisionType != CollisionType.Dynamic)
            {
                return;
            }
            if (!Objects.Contains(A) || !Objects.Contains(B) || A.CollisionMove == null || B.CollisionMove == null)
            {
                return;
            }
            Vector3 Between = B.World.Translation - A.World.Translation;
            float Distance = Between.Length();
            float Reach = A.Radius + B.Radius;
            if (Distance >= Reach || Distance < 0.0001f)
            {
                return;
            }
            CollisionPoint Point = new CollisionPoint { SurfaceNormal = Between / Distance };

            foreach (SceneObject Object in new[] { A, B })
            {
                SceneObject Other = Object == A ? B : A;
                if (Object.CollisionType == CollisionType.Dynamic)
                {
                    Object.RaiseCollision(Object, Other, Point);
                }
                else
                {
                    Object.RaiseCollision(Other, Object, Point);
                }
            }
            if (A.CollisionMove == null || B.CollisionMove == null)
            {
                return;
            }

            float InverseA = A.CollisionType == CollisionType.Dynamic ? 1f / Math.Max(A.Mass, 0.0001f) : 0f;
            float InverseB = B.CollisionType == CollisionType.Dynamic ? 1f / Math.Max(B.Mass, 0.0001f) : 0f;
            float Inverse = InverseA + InverseB;
            Vector3 Normal = Point.SurfaceNormal;
            float Overlap = Reach - Distance;
            Nudge(A, -Normal * Overlap * InverseA / Inverse);
            Nudge(B, Normal * Overlap * InverseB / Inverse);

            float Closing = Vector3.Dot(A.CollisionMove.Velocity - B.CollisionMove.Velocity, Normal);
            if (Closing > 0f)
            {
                float Impulse = (1f + Restitution) * Closing / Inverse;
                A.CollisionMove.Velocity -= Normal * Impulse * InverseA;
                B.CollisionMove.Velocity += Normal * Impulse * InverseB;
            }
        }

        static void Nudge(SceneObject Object, Vector3 Offset)
        {
            Matrix World = Object.World;
            World.Translation += Offset;
            Object.World = World;
        }
    }
}
