// Stand-in for the SunBurn renderer (not served): each visible object is drawn as a lit unit
// sphere transformed by its World, seen through the camera given to SceneState. No shadows and
// no materials.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    public class RenderManager
    {
        const int Rings = 16;
        const int Segments = 24;

        readonly ObjectManager Objects;
        internal SceneState State;
        BasicEffect Effect;
        VertexBuffer Vertices;
        IndexBuffer Indices;

        public RenderManager(ObjectManager Objects)
        {
            this.Objects = Objects;
        }

        public void Render()
        {
            GraphicsDevice Device = SunBurnCoreSystem.Instance.GraphicsDevice;
            if (Effect == null)
            {
                CreateSphere(Device);
            }
            Device.Clear(new Color(20, 24, 36));
            if (State == null)
            {
                return;
            }
            Device.BlendState = BlendState.Opaque;
            Device.DepthStencilState = DepthStencilState.Default;
            Device.RasterizerState = RasterizerState.CullNone;
            Device.SetVertexBuffer(Vertices);
            Device.Indices = Indices;
            Effect.View = State.View;
            Effect.Projection = State.Projection;
            foreach (SceneObject Object in Objects.Objects)
            {
                if (Object.Visibility == ObjectVisibility.None)
                {
                    continue;
                }
                // A colour per name, so that the marbles can be told apart.
                int Hash = 0;
                foreach (char Letter in Object.Name)
                {
                    Hash = Hash * 31 + Letter;
                }
                Effect.DiffuseColor = new Vector3(0.35f + (Hash & 7) * 0.09f, 0.35f + ((Hash >> 3) & 7) * 0.09f, 0.35f + ((Hash >> 6) & 7) * 0.09f);
                Effect.World = Object.World;
                foreach (EffectPass Pass in Effect.CurrentTechnique.Passes)
                {
                    Pass.Apply();
                    Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, Rings * Segments * 2);
                }
            }
        }

        void CreateSphere(GraphicsDevice Device)
        {
            Effect = new BasicEffect(Device);
            Effect.EnableDefaultLighting();
            List<VertexPositionNormalTexture> Points = new List<VertexPositionNormalTexture>();
            for (int Ring = 0; Ring <= Rings; Ring++)
            {
                float Latitude = MathHelper.Pi * Ring / Rings;
                for (int Segment = 0; Segment <= Segments; Segment++)
                {
                    float Longitude = MathHelper.TwoPi * Segment / Segments;
                    Vector3 Normal = new Vector3((float)(Math.Sin(Latitude) * Math.Cos(Longitude)), (float)Math.Cos(Latitude), (float)(Math.Sin(Latitude) * Math.Sin(Longitude)));
                    Points.Add(new VertexPositionNormalTexture(Normal, Normal, new Vector2((float)Segment / Segments, (float)Ring / Rings)));
                }
            }
            List<short> Triangles = new List<short>();
            for (int Ring = 0; Ring < Rings; Ring++)
            {
                for (int Segment = 0; Segment < Segments; Segment++)
                {
                    short Corner = (short)(Ring * (Segments + 1) + Segment);
                    short Below = (short)(Corner + Segments + 1);
                    Triangles.AddRange(new short[] { Corner, (short)(Corner + 1), Below, Below, (short)(Corner + 1), (short)(Below + 1) });
                }
            }
            Vertices = new VertexBuffer(Device, typeof(VertexPositionNormalTexture), Points.Count, BufferUsage.WriteOnly);
            Vertices.SetData(Points.ToArray());
            Indices = new IndexBuffer(Device, IndexElementSize.SixteenBits, Triangles.Count, BufferUsage.WriteOnly);
            Indices.SetData(Triangles.ToArray());
        }
    }
}
