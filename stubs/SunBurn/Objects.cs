// Stand-in for the SunBurn engine's scene objects and collision types (not served). Every object
// is a sphere of radius |World.Right| for the stand-in physics in ObjectManager.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Core
{
    public enum HullType { Sphere, ConvexHull }

    public enum CollisionType { None, Static, Dynamic }

    public enum UpdateType { None, Automatic, Dynamic }

    public enum StaticLightingType { None }

    public enum ObjectVisibility { None, Rendered, RenderAllShadowed }

    public enum ObjectFilter { }

    public interface ISceneEntity
    {
        Matrix World { get; set; }

        ComponentCollection Components { get; }
    }

    public abstract class SceneEntity : ISceneEntity
    {
        string name = "";

        protected SceneEntity()
        {
            World = Matrix.Identity;
            Components = new ComponentCollection(this);
        }

        /// <summary>Never null: an unnamed object has an empty name.</summary>
        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public Matrix World { get; set; }

        public ComponentCollection Components { get; private set; }
    }
}

namespace SynapseGaming.LightingSystem.Collision
{
    public interface IMovableObject
    {
        string Name { get; }
    }

    public struct CollisionPoint
    {
        /// <summary>Unit vector between the two centres.</summary>
        public Vector3 SurfaceNormal;
    }

    public delegate void CollisionReactDelegate(IMovableObject collider, IMovableObject collidee, CollisionPoint worldcollisionpoint, ref bool collisionhandled);

    /// <summary>An object's motion: its velocity, and the forces added for the next step.</summary>
    public class CollisionMove
    {
        internal Vector3 Velocity;
        internal Vector3 Force;

        /// <summary>Direction of the velocity (zero when still).</summary>
        public Vector3 Normal
        {
            get { return Velocity == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(Velocity); }
        }

        /// <summary>Speed in units per second.</summary>
        public float Distance
        {
            get { return Velocity.Length(); }
        }

        public void ApplyWorldForce(Vector3 Point, Vector3 WorldForce)
        {
            Force += WorldForce;
        }
    }
}

namespace SynapseGaming.LightingSystem.Rendering
{
    public class SceneObject : SceneEntity, IMovableObject
    {
        CollisionType collisionType;

        public SceneObject()
        {
            Mass = 1f;
            UpdateType = UpdateType.Automatic;
            Visibility = ObjectVisibility.Rendered;
        }

        public SceneObject(ModelMesh Mesh, string Name) : this()
        {
            this.Name = Name;
            AddModelMesh(Mesh, null);
        }

        public float Mass { get; set; }

        public bool AffectedByGravity { get; set; }

        public HullType HullType { get; set; }

        public UpdateType UpdateType { get; set; }

        public StaticLightingType StaticLightingType { get; set; }

        public ObjectVisibility Visibility { get; set; }

        /// <summary>Non-null whenever the object collides.</summary>
        public CollisionMove CollisionMove { get; private set; }

        public CollisionType CollisionType
        {
            get { return collisionType; }
            set
            {
                collisionType = value;
                if (value == CollisionType.None)
                {
                    CollisionMove = null;
                }
                else if (CollisionMove == null)
                {
                    CollisionMove = new CollisionMove();
                }
            }
        }

        public event CollisionReactDelegate CollisionReactEvent;

        /// <summary>Radius of the object's sphere.</summary>
        internal float Radius
        {
            get { return World.Right.Length(); }
        }

        /// <summary>The renderer draws every object as a sphere, so the mesh is not kept.</summary>
        public void AddModelMesh(ModelMesh Mesh, string EffectName)
        {
        }

        internal void RaiseCollision(IMovableObject Collider, IMovableObject Collidee, CollisionPoint Point)
        {
            bool Handled = false;
            if (CollisionReactEvent != null)
            {
                CollisionReactEvent(Collider, Collidee, Point, ref Handled);
            }
        }
    }
}

namespace SynapseGaming.LightingSystem.Lights
{
    public class BaseLight
    {
        public string Name = "";
    }
}
