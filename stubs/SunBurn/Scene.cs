// Stand-in for the SunBurn engine's scene data (not served): a scene is plain content data,
// built by mgcb's XmlImporter from the XML in stubs/Scenes and loaded with ContentManager.Load.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SynapseGaming.LightingSystem.Core
{
    public class Scene
    {
        public List<SceneObjectData> Objects = new List<SceneObjectData>();

        /// <summary>Names of the scene's lights.</summary>
        [ContentSerializer(Optional = true)]
        public List<string> Lights = new List<string>();
    }

    public class SceneObjectData
    {
        public string Name = "";

        public Matrix World = Matrix.Identity;

        [ContentSerializer(Optional = true)]
        public float Mass = 1f;

        [ContentSerializer(Optional = true)]
        public bool AffectedByGravity;

        [ContentSerializer(Optional = true)]
        public CollisionType CollisionType = CollisionType.None;

        [ContentSerializer(Optional = true)]
        public List<SceneComponentData> Components = new List<SceneComponentData>();
    }

    /// <summary>A component by its full type name, with its stored values as text.</summary>
    public class SceneComponentData
    {
        public string TypeName = "";

        [ContentSerializer(Optional = true)]
        public Dictionary<string, string> Values = new Dictionary<string, string>();
    }

    public class SceneEnvironment
    {
        public float VisibleDistance = 500f;
    }

    /// <summary>The engine's list of shared content; the game only loads it.</summary>
    public class ContentRepository
    {
    }
}
