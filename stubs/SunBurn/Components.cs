// Stand-in for the SunBurn engine's component and serialization types (not served): components
// hang off scene objects, get OnUpdate each physics step, and load their settings from scene data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Components
{
    /// <summary>The untyped side of a component, as its owner's collection sees it.</summary>
    public abstract class BaseComponent
    {
        internal ISceneEntity Owner;

        public virtual void OnUpdate(GameTime gametime)
        {
        }

        public virtual void OnAddedToParentObject()
        {
        }
    }

    public abstract class BaseComponent<T> : BaseComponent where T : class, ISceneEntity
    {
        public T ParentObject
        {
            get { return Owner as T; }
        }
    }

    public class ComponentCollection
    {
        readonly ISceneEntity Owner;
        internal readonly List<BaseComponent> Items = new List<BaseComponent>();

        public ComponentCollection(ISceneEntity Owner)
        {
            this.Owner = Owner;
        }

        /// <summary>The first component of exactly type T, or null.</summary>
        public T GetComponent<T>(bool IncludeDerived) where T : BaseComponent
        {
            foreach (BaseComponent Component in Items)
            {
                if (Component.GetType() == typeof(T))
                {
                    return (T)Component;
                }
            }
            return null;
        }

        public void Add(BaseComponent Component)
        {
            Component.Owner = Owner;
            Items.Add(Component);
            Component.OnAddedToParentObject();
        }
    }
}

namespace SynapseGaming.LightingSystem.Serialization
{
    public interface IFullSerializable
    {
        void SetObjectData(SerializationInfo info, StreamingContext context);
    }

    public static class SerializationHelper
    {
        /// <summary>
        /// Sets Field from the stored value named Name, converted to T. An absent name leaves the
        /// field as it was.
        /// </summary>
        public static void DeserializeField<T>(ref T Field, SerializationInfo Info, string Name, bool Optional)
        {
            foreach (SerializationEntry Entry in Info)
            {
                if (Entry.Name != Name)
                {
                    continue;
                }
                Type Target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (Entry.Value == null || Target.IsInstanceOfType(Entry.Value))
                {
                    Field = (T)Entry.Value;
                }
                else if (Target.IsEnum)
                {
                    Field = (T)Enum.Parse(Target, Entry.Value.ToString());
                }
                else
                {
                    Field = (T)Convert.ChangeType(Entry.Value, Target, CultureInfo.InvariantCulture);
                }
                return;
            }
        }

        public static void SerializeFieldOrEnum<T>(ref T Field, SerializationInfo Info, string Name)
        {
            Info.AddValue(Name, Field);
        }
    }
}
