// Stand-in for the XUL UI library (not served). A page is plain XML of nested Panel (a filled
// rectangle) and Label elements, each with optional Name, X, Y, Width, Height, Color ("r,g,b" or
// "r,g,b,a") and Visible; a Label has Text, or Variable naming a bound XULString whose current
// String is drawn each frame, and may set Scale and Center="true".
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XUL
{
    public enum XULEvent { ExitScreen }

    /// <summary>A text value that labels bind to by name.</summary>
    public class XULString
    {
        public string String = "";
    }

    public class XULWidget
    {
        public Vector2 Position;
        public Vector2 Size;
        public bool Visible = true;
        public XULWidget Parent;
        public Color Color = Color.Transparent;
        internal XULBase Base;
        internal readonly List<XULWidget> Children = new List<XULWidget>();

        public void Clear()
        {
            Children.Clear();
        }

        /// <summary>Loads a page as a child of this widget; null when the page is missing.</summary>
        public XULWidget LoadFromXML(string Path)
        {
            XElement Page;
            try
            {
                using (Stream Stream = TitleContainer.OpenStream(Path.Replace('\\', '/')))
                {
                    Page = XElement.Load(Stream);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
            return Read(Page, this);
        }

        XULWidget Read(XElement Element, XULWidget Parent)
        {
            XULWidget Widget = Element.Name.LocalName == "Label" ? new XULLabelWidget() : new XULWidget();
            Widget.Base = Base;
            Widget.Parent = Parent;
            Widget.Position = new Vector2(Number(Element, "X"), Number(Element, "Y"));
            Widget.Size = new Vector2(Number(Element, "Width"), Number(Element, "Height"));
            Widget.Visible = (string)Element.Attribute("Visible") != "false";
            string Color = (string)Element.Attribute("Color");
            if (Color != null)
            {
                float[] Parts = Color.Split(',').Select(Part => float.Parse(Part, CultureInfo.InvariantCulture) / 255f).ToArray();
                Widget.Color = new Color(Parts[0], Parts[1], Parts[2], Parts.Length > 3 ? Parts[3] : 1f);
            }
            else if (Widget is XULLabelWidget)
            {
                Widget.Color = Microsoft.Xna.Framework.Color.White;
            }
            XULLabelWidget Label = Widget as XULLabelWidget;
            if (Label != null)
            {
                Label.Label = (string)Element.Attribute("Text") ?? "";
                Label.Variable = (string)Element.Attribute("Variable");
                Label.Scale = Element.Attribute("Scale") == null ? 1f : Number(Element, "Scale");
                Label.Center = (string)Element.Attribute("Center") == "true";
            }
            string Name = (string)Element.Attribute("Name");
            if (Name != null && Base != null)
            {
                Base.WidgetNames[Name] = Widget;
            }
            Parent.Children.Add(Widget);
            foreach (XElement Child in Element.Elements())
            {
                Read(Child, Widget);
            }
            return Widget;
        }

        static float Number(XElement Element, string Name)
        {
            string Text = (string)Element.Attribute(Name);
            return Text == null ? 0f : float.Parse(Text, CultureInfo.InvariantCulture);
        }

        internal virtual void Draw(SpriteBatch Batch, Vector2 Origin)
        {
            if (!Visible)
            {
                return;
            }
            Vector2 Corner = Origin + Position;
            if (Color.A > 0)
            {
                Batch.Draw(Base.Blank, new Rectangle((int)Corner.X, (int)Corner.Y, (int)Size.X, (int)Size.Y), Color);
            }
            foreach (XULWidget Child in Children)
            {
                Child.Draw(Batch, Corner);
            }
        }
    }

    public class XULLabelWidget : XULWidget
    {
        public string Label = "";
        internal string Variable;
        internal float Scale = 1f;
        internal bool Center;

        internal override void Draw(SpriteBatch Batch, Vector2 Origin)
        {
            if (!Visible)
            {
                return;
            }
            XULString Bound;
            string Text = Variable != null && Base.Variable.TryGetValue(Variable, out Bound) ? Bound.String : Label;
            Vector2 Corner = Origin + Position;
            if (Center)
            {
                Corner.X += (Size.X - Base.Font.MeasureString(Text).X * Scale) / 2;
            }
            Batch.DrawString(Base.Font, Text ?? "", Corner, Color, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>Holds the page tree, the named widgets and the bound variables, and draws them.</summary>
    public class XULBase : DrawableGameComponent
    {
        readonly ContentManager Content;
        SpriteBatch Batch;
        internal SpriteFont Font;
        internal Texture2D Blank;

        public Dictionary<string, XULString> Variable = new Dictionary<string, XULString>();
        public Dictionary<string, XULWidget> WidgetNames = new Dictionary<string, XULWidget>();
        public XULWidget RootWidget;

        public XULBase(Game Game, ContentManager Content) : base(Game)
        {
            this.Content = Content;
            RootWidget = new XULWidget { Base = this };
            Viewport Viewport = Game.GraphicsDevice.Viewport;
            RootWidget.Size = new Vector2(Viewport.Width, Viewport.Height);
        }

        public void SetVariable(string Name, XULString Value)
        {
            Variable[Name] = Value;
        }

        public XULWidget GetWidget(string Name)
        {
            XULWidget Widget;
            return WidgetNames.TryGetValue(Name, out Widget) ? Widget : null;
        }

        /// <summary>Pages here have no event handlers, so an event changes nothing.</summary>
        public void SendEvent(XULEvent Event, string Argument)
        {
        }

        protected override void LoadContent()
        {
            Font = Content.Load<SpriteFont>("XUL/Font1");
            Batch = new SpriteBatch(GraphicsDevice);
            Blank = new Texture2D(GraphicsDevice, 1, 1);
            Blank.SetData(new[] { Color.White });
        }

        public override void Draw(GameTime GameTime)
        {
            Batch.Begin();
            RootWidget.Draw(Batch, Vector2.Zero);
            Batch.End();
        }
    }
}
