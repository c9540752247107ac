// Stand-in for the SunBurn engine (not served): the scene interface and its managers. Physics is
// plain Newtonian motion of spheres on a floor disc, rendering draws each object as a lit sphere,
// and the editor is never attached.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Serialization;
using SynapseGaming.LightingSystem.Shadows.Forward;

namespace SynapseGaming.LightingSystem.Core
{
    public enum RenderingSystemType { Forward }

    public enum CollisionSystemType { Physics }

    public enum DetailPreference { Medium, FullOrHigh }

    public enum SamplingPreference { Anisotropic }

    public class SystemPreferences
    {
        public DetailPreference EffectDetail { get; set; }
        public int MaxAnisotropy { get; set; }
        public DetailPreference PostProcessingDetail { get; set; }
        public DetailPreference ShadowDetail { get; set; }
        public float ShadowQuality { get; set; }
        public SamplingPreference TextureSampling { get; set; }
    }

    /// <summary>Holds the services the renderer draws with.</summary>
    public class SunBurnCoreSystem
    {
        internal static SunBurnCoreSystem Instance;
        internal readonly IServiceProvider Services;

        public SunBurnCoreSystem(IServiceProvider Services, ContentManager Content)
        {
            this.Services = Services;
            Instance = this;
        }

        internal GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public void Unload()
        {
        }
    }

    public class FrameBuffers : IDisposable
    {
        public FrameBuffers(int Width, int Height, DetailPreference Detail, DetailPreference AntiAliasing)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The camera of the frame being drawn.</summary>
    public class SceneState
    {
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }

        public void BeginFrameRendering(Matrix View, Matrix Projection, GameTime GameTime, SceneEnvironment Environment, FrameBuffers FrameBuffers, bool RenderingToScreen)
        {
            this.View = View;
            this.Projection = Projection;
        }

        public void EndFrameRendering()
        {
        }
    }

    public static class SystemConsole
    {
        public static void AddMessage(string Message, float Seconds)
        {
            Console.WriteLine(Message);
        }
    }

    public class EditorManager
    {
        public bool EditorAttached
        {
            get { return false; }
        }

        public void Update(GameTime GameTime)
        {
        }
    }

    public class ResourceManager
    {
        readonly List<IDisposable> Owned = new List<IDisposable>();

        public void AssignOwnership(IDisposable Resource)
        {
            Owned.Add(Resource);
        }

        public void Unload()
        {
            foreach (IDisposable Resource in Owned)
            {
                Resource.Dispose();
            }
            Owned.Clear();
        }
    }

    public class LightManager
    {
        internal readonly List<BaseLight> Lights = new List<BaseLight>();

        public void Submit(BaseLight Light)
        {
            Lights.Add(Light);
        }

        public T Find<T>(string Name, bool SearchChildren) where T : BaseLight
        {
            return Lights.OfType<T>().FirstOrDefault(Light => Light.Name == Name);
        }

        public void Remove(BaseLight Light)
        {
            Lights.Remove(Light);
        }
    }

    public class SceneInterface
    {
        public ObjectManager ObjectManager { get; private set; }
        public LightManager LightManager { get; private set; }
        public RenderManager RenderManager { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        public ShadowMapManager ShadowMapManager { get; private set; }
        public EditorManager Editor { get; private set; }

        public void CreateDefaultManagers(RenderingSystemType Rendering, CollisionSystemType Collision, bool Editor)
        {
            ObjectManager = new ObjectManager();
            LightManager = new LightManager();
            RenderManager = new RenderManager(ObjectManager);
            ResourceManager = new ResourceManager();
            ShadowMapManager = new ShadowMapManager();
            this.Editor = new EditorManager();
        }

        /// <summary>The plain renderer has no quality settings to apply.</summary>
        public void ApplyPreferences(SystemPreferences Preferences)
        {
        }

        /// <summary>
        /// Makes fresh objects and lights from the scene data; each component is created by its
        /// type name and given its stored values through SetObjectData.
        /// </summary>
        public void Submit(Scene Scene)
        {
            foreach (SceneObjectData Data in Scene.Objects)
            {
                SceneObject Object = new SceneObject();
                Object.Name = Data.Name;
                Object.World = Data.World;
                Object.Mass = Data.Mass;
                Object.AffectedByGravity = Data.AffectedByGravity;
                Object.CollisionType = Data.CollisionType;
                foreach (SceneComponentData ComponentData in Data.Components)
                {
                    Object.Components.Add(CreateComponent(ComponentData));
                }
                ObjectManager.Submit(Object);
            }
            foreach (string Light in Scene.Lights)
            {
                LightManager.Submit(new BaseLight { Name = Light });
            }
        }

        static BaseComponent CreateComponent(SceneComponentData Data)
        {
            Type Type = AppDomain.CurrentDomain.GetAssemblies().Select(Assembly => Assembly.GetType(Data.TypeName)).FirstOrDefault(Found => Found != null);
            if (Type == null)
            {
                throw new ContentLoadException("Component type not found: " + Data.TypeName);
            }
            BaseComponent Component = (BaseComponent)Activator.CreateInstance(Type, true);
            IFullSerializable Serializable = Component as IFullSerializable;
            if (Serializable != null)
            {
                SerializationInfo Info = new SerializationInfo(Type, new FormatterConverter());
                foreach (KeyValuePair<string, string> Value in Data.Values)
                {
                    Info.AddValue(Value.Key, Value.Value);
                }
                Serializable.SetObjectData(Info, new StreamingContext());
            }
            return Component;
        }

        public void Clear()
        {
            ObjectManager.Clear();
            LightManager.Lights.Clear();
        }

        public void Update(GameTime GameTime)
        {
            ObjectManager.Update(GameTime);
        }

        public void Unload()
        {
            Clear();
            ResourceManager.Unload();
        }

        public void BeginFrameRendering(SceneState State)
        {
            RenderManager.State = State;
        }

        public void EndFrameRendering()
        {
            RenderManager.State = null;
        }
    }
}

namespace SynapseGaming.LightingSystem.Shadows.Forward
{
    public class ShadowMapManager
    {
        public bool PreferHalfFloatTextureFormat { get; set; }

        public float[] ShadowLODRangeHints { get; } = new float[3];
    }
}

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>There is no splash art: the splash is over on its first update.</summary>
    public class SplashScreenGameComponent : GameComponent
    {
        public SplashScreenGameComponent(Game Game) : base(Game)
        {
        }

        public static bool DisplayComplete { get; private set; }

        public bool ShowDuringDevelopment { get; set; }

        public override void Update(GameTime GameTime)
        {
            DisplayComplete = true;
        }
    }
}
