/*
 * Draws one depth interval as a flat textured rectangle in the XY plane and writes its name and
 * depth limits over it. The rectangle spans a given left and right X, and the scaled, negated top
 * and bottom depths. Draw calls FillVertices to place the corners and fit the texture coordinates.
 * DrawText reuses the positions FillVertices last wrote, so it belongs after Draw.
 * LithologySettings holds the user-editable appearance, which is read again at every draw.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

namespace WC3d
{
    public class Lithology : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Dispose releases this texture, so it must not be given to another instance that keeps
        /// drawing after this one is disposed.
        /// </summary>
        private Texture2D image;
        /// <summary>
        /// Corners in the order top-left, top-right, bottom-left, bottom-right; positions stay zero
        /// until FillVertices runs.
        /// </summary>
        private VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[4];
        internal Int16[] indexes = new Int16[] { 0, 1, 2, 2, 1, 3 };
        private float top;
        private float bottom;
        private string name = String.Empty;
        private float scaleFactor;
        /// <summary>
        /// Read at every draw, so edits to the shared settings show on the next frame without
        /// rebuilding this object.
        /// </summary>
        private LithologySettings settings;
        #endregion
        #region Constructors
        internal Lithology(LithologySettings aSettings, Texture2D aTexture, float aTop, float aBottom, string aName, float aScaleFactor)
        {
            top = aTop;
            bottom = aBottom;
            image = aTexture;
            name = aName;
            settings = aSettings;
            scaleFactor = aScaleFactor;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal = Vector3.Backward;
            }

            // Start by covering the image once; FillVertices overwrites the far U and V with
            // pixel-based values.
            vertices[0].TextureCoordinate = new Vector2(0, 0);
            vertices[1].TextureCoordinate = new Vector2(1, 0);
            vertices[2].TextureCoordinate = new Vector2(0, 1);
            vertices[3].TextureCoordinate = new Vector2(1, 1);
        }
        #endregion
        #region Public Properties
        public string Name
        {
            get
            {
                return name;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Positions are aLeft or aRight and -top or -bottom, each divided by scaleFactor, so
        /// deeper layers sit lower. Corners 0 and 3 are then projected with aInitialViewMatrix, not
        /// the current view, and the far texture coordinates become that pixel span over the image
        /// size. The tiling therefore stays fixed while the camera moves. Example: a 256 by 96
        /// pixel span over a 64 by 32 image gives U up to 4 and V up to 3, which is four by three
        /// tiles.
        /// </summary>
        public void FillVertices(BasicEffect aEffect, float aLeft, float aRight, Matrix aInitialViewMatrix)
        {
            vertices[0].Position.X = aLeft / scaleFactor;
            vertices[0].Position.Y = -top / scaleFactor;
            vertices[1].Position.X = aRight / scaleFactor;
            vertices[1].Position.Y = -top / scaleFactor;
            vertices[2].Position.X = aLeft / scaleFactor;
            vertices[2].Position.Y = -bottom / scaleFactor;
            vertices[3].Position.X = aRight / scaleFactor;
            vertices[3].Position.Y = -bottom / scaleFactor;
            Vector3 pt1 = aEffect.GraphicsDevice.Viewport.Project(vertices[0].Position, aEffect.Projection, aInitialViewMatrix, aEffect.World);
            Vector3 pt2 = aEffect.GraphicsDevice.Viewport.Project(vertices[3].Position, aEffect.Projection, aInitialViewMatrix, aEffect.World);
            vertices[1].TextureCoordinate.X = (pt2.X - pt1.X) / image.Width;
            vertices[2].TextureCoordinate.Y = (pt2.Y - pt1.Y) / image.Height;
            vertices[3].TextureCoordinate.X = vertices[1].TextureCoordinate.X;
            vertices[3].TextureCoordinate.Y = vertices[2].TextureCoordinate.Y;
        }
        public void Draw(BasicEffect aEffect, float aLeft, float aRight, Matrix aInitialViewMatrix)
        {
            aEffect.DiffuseColor = new Vector3(1);
            FillVertices(aEffect, aLeft, aRight, aInitialViewMatrix);
            aEffect.GraphicsDevice.VertexDeclaration = new VertexDeclaration(aEffect.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            aEffect.Texture = image;
            aEffect.TextureEnabled = true;
            // Wrap addressing lets the coordinates above 1 from FillVertices repeat the image
            // instead of stretching its edge pixels.
            aEffect.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            aEffect.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            // The Transparency setter keeps values within 1 to 100, so alpha runs from 0.01 to 1.
            aEffect.Alpha = settings.Transparency / 100f;
            aEffect.Begin();
            foreach (EffectPass pass in aEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                aEffect.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(
                    PrimitiveType.TriangleList, vertices, 0, vertices.Length, indexes, 0, indexes.Length / 3);
                pass.End();
            }
            aEffect.End();
            aEffect.TextureEnabled = false;
            aEffect.Texture = null;
        }
        public void DrawText(BasicEffect aEffect, SpriteBatch aSpriteBatch, SpriteFont aFont)
        {
            // Skips labelling when either midpoint coordinate is exactly zero; a vertex array
            // FillVertices has not yet touched, with every position zero, meets this test.
            if (vertices[0].Position.Y + vertices[2].Position.Y == 0 || vertices[0].Position.X + vertices[1].Position.X == 0) //Proection was failed
                return;
            
            // The finally block pairs this Begin with End, so the early return below still closes
            // the batch.
            aSpriteBatch.Begin();
            try
            {
                float y = (vertices[0].Position.Y + vertices[2].Position.Y) / 2;
                float x = (vertices[0].Position.X + vertices[1].Position.X) / 2;
                Vector2 v = aFont.MeasureString(Name);
                Vector3 bounds1 = aEffect.GraphicsDevice.Viewport.Project(vertices[0].Position, aEffect.Projection, aEffect.View, aEffect.World);
                Vector3 bounds2 = aEffect.GraphicsDevice.Viewport.Project(vertices[3].Position, aEffect.Projection, aEffect.View, aEffect.World);
                // Shrinks the text to fit the projected rectangle and never enlarges it. Example:
                // a 10 by 300 pixel box with text measuring 20 by 100 gives min(1, 0.5, 3) = 0.5.
                // This uses the current view, so labels follow the camera.
                Single lScale = Math.Min(1.0f, Math.Min((bounds2.Y - bounds1.Y) / v.Y, (bounds2.X - bounds1.X) / v.X));
                // Zero or negative means corner 3 does not project below and to the right of
                // corner 0, so no label is drawn, depths included.
                if (lScale <= 0f)
                    return;
                v *= lScale;
                Vector3 pt2 = aEffect.GraphicsDevice.Viewport.Project(new Vector3(x, y, 0), aEffect.Projection, aEffect.View, aEffect.World);
                if (settings.ShowName)
                    aSpriteBatch.DrawString(aFont, Name, new Vector2(pt2.X - (v.X / 2), pt2.Y - (v.Y / 2)),
                        settings.Color, 0, Vector2.Zero, lScale, SpriteEffects.None, 0);
                if (settings.ShowDepths)
                {
                    lScale *= 0.8f;
                    // Drawn with its lower-right corner at the rectangle's bottom-right corner, so
                    // it sits just inside it; the top depth below starts from the top-left corner.
                    string str = bottom.ToString();
                    x = vertices[1].Position.X;
                    y = vertices[2].Position.Y;
                    pt2 = aEffect.GraphicsDevice.Viewport.Project(new Vector3(x, y, 0), aEffect.Projection, aEffect.View, aEffect.World);
                    v = aFont.MeasureString(str) * lScale;
                    aSpriteBatch.DrawString(aFont, str, new Vector2(pt2.X - v.X, pt2.Y - v.Y), settings.Color, 0, Vector2.Zero, lScale, SpriteEffects.None, 0);
                    x = vertices[0].Position.X;
                    y = vertices[0].Position.Y;
                    str = top.ToString();
                    pt2 = aEffect.GraphicsDevice.Viewport.Project(new Vector3(x, y, 0), aEffect.Projection, aEffect.View, aEffect.World);
                    aSpriteBatch.DrawString(aFont, str, new Vector2(pt2.X, pt2.Y), settings.Color, 0, Vector2.Zero, lScale, SpriteEffects.None, 0);
                }
            }
			finally
			{
				aSpriteBatch.End();
			}            
        }
        public void Dispose()
        {
            image.Dispose();
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Loads Content/Water.png relative to the current directory as a System.Drawing image; the
        /// caller owns it and must dispose it.
        /// </summary>
        public static System.Drawing.Image GetWaterImage()
        {
            return Image.FromFile(System.IO.Path.Combine("Content", "Water.png"));
        }
        #endregion
    }
    #region LithologySettings
    /// <summary>
    /// Stored as XML in settings and shown as an expandable entry in a property grid.
    /// </summary>
    [Serializable]
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LithologySettings
    {
        #region Private Fields
        private bool showName;
        private bool showDepths;
        private bool visible;
        private int transparency; 
        private Microsoft.Xna.Framework.Graphics.Color color;
        #endregion
        #region Public Properties
        [Description("Transparency from 1 to 100")]
        public int Transparency
        {
            get { return transparency; }
            set { transparency = Math.Max(1, Math.Min(100, value)); }
        }
        [Browsable(false)]
        public Microsoft.Xna.Framework.Graphics.Color Color
        {
            get { return color; }
            set { color = value; }
        }
        /// <summary>
        /// Property-grid view of Color using the CustomPrimitive converters; XmlIgnore makes Color
        /// the only stored copy of the colour.
        /// </summary>
        [DisplayName("Font Color")]
        [System.Xml.Serialization.XmlIgnore]
        public System.Drawing.Color _Color
        {
            get { return CustomPrimitive.XNAtoDrawing(color); }
            set { color = CustomPrimitive.DrawingToXNA(value); }
        }
        [DisplayName("Show Name")]
        public bool ShowName
        {
            get { return showName; }
            set { showName = value; }
        }
        [DisplayName("Show Depths")]
        public bool ShowDepths
        {
            get { return showDepths; }
            set { showDepths = value; }
        }
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Writes the fields directly, skipping the setters, into an existing object, so code
        /// holding that object sees the new values.
        /// </summary>
        public void AssignTo(LithologySettings aSettings)
        {
            aSettings.showName = showName;
            aSettings.showDepths = showDepths;
            aSettings.visible = visible;
            aSettings.transparency = transparency;
            aSettings.color = color;
        }

        public override string ToString()
        {
            return "Lithology Format";
        }
        #endregion
    }
    #endregion
}
