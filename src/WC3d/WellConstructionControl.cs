/*
 * Renders a well construction in 3D inside a WinForms control, using an XNA graphics device that
 * the control owns and hands out as its own graphics device service. Callers add pipes, casings,
 * cement and open hole sections with Add and lithology bands with AddLithology, usually between
 * BeginUpdate and EndUpdate. EndUpdate recomputes the extents, the grid, the horizontal
 * exaggeration ratio, the joining pieces between open holes and the effect matrices, and OnPaint
 * then draws the grid, the sections, the side captions and the lithology. Mouse drags rotate or
 * pan according to the tool picked in the context menu, the wheel changes the scale, and the
 * Settings object is loaded from and saved to the application settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WC3d
{
    /// <summary>
    /// The control serves as its own IServiceProvider, so the ContentManager built on it gets its
    /// graphics device from this control.
    /// </summary>
    public class WellConstructionControl : System.Windows.Forms.Control, IGraphicsDeviceService, IServiceProvider
    {
        /// <summary>
        /// Display options stored as XML in the application settings and also edited through a
        /// property grid, which is why several members carry display attributes.
        /// </summary>
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public class Settings
        {
            /// <summary>
            /// Kept as an XNA colour for drawing; the grid edits it through _BackgroundColor.
            /// </summary>
            private Microsoft.Xna.Framework.Graphics.Color backgroundColor = Microsoft.Xna.Framework.Graphics.Color.White;
            private PipeSettings pipeSettings = new PipeSettings
            {
                DisplayFormat = "[Name]: [OD]x[ID][DiameterMU], [Length][DepthMU]",
                Color = Microsoft.Xna.Framework.Graphics.Color.SteelBlue,
                DisplayAngle = 220,
                ShowCaptions = true,
            };
            private PipeSettings openHoleSettings = new PipeSettings
            {
                DisplayFormat = "Open Hole: [ID][DiameterMU], [Top]-[Bottom][DepthMU]",
                Color = Microsoft.Xna.Framework.Graphics.Color.Tan,
                DisplayAngle = 200,
                ShowCaptions = true,
            };
            private PipeSettings casingSettings = new PipeSettings
            {
                DisplayFormat = "[Name]: [OD][DiameterMU], [Top]-[Bottom][DepthMU]",
                Color = Microsoft.Xna.Framework.Graphics.Color.Maroon,
                DisplayAngle = 160,
                ShowCaptions = true,
            };
            private PipeSettings cementSettings = new PipeSettings
            {
                DisplayFormat = "[Name]: [Top] - [Bottom][DepthMU]",
                Color = Microsoft.Xna.Framework.Graphics.Color.LightGray,
                DisplayAngle = 180,
                ShowCaptions = true,
            };
            /// <summary>
            /// The lithology strip is shown with depths and names and a transparency of 65 unless
            /// the loaded settings change it.
            /// </summary>
            LithologySettings lithologySettings = new LithologySettings { Color = Microsoft.Xna.Framework.Graphics.Color.Black, ShowDepths = true, ShowName = true, Visible = true, Transparency = 65 };
            GridSettings gridSettings = new GridSettings();
            /// <summary>
            /// Starts at 1, which is also the scale the control uses before settings are read.
            /// </summary>
            float initialViewScale = 1;
            float initialViewAngle;
            TransfotmationTool tool;

            [Browsable(false)]
            public Microsoft.Xna.Framework.Graphics.Color BackgroundColor
            {
                // This XNA value is the serialized form, since the property grid proxy below is
                // excluded from XML.
                get { return backgroundColor; }
                set { backgroundColor = value; }
            }

            [DisplayName("Background Color")]
            [System.Xml.Serialization.XmlIgnore]
            public System.Drawing.Color _BackgroundColor
            {
                // Converts on each access, so the grid reads and writes the same backing field as
                // BackgroundColor.
                get { return CustomPrimitive.XNAtoDrawing(backgroundColor); }
                set { backgroundColor = CustomPrimitive.DrawingToXNA(value); }
            }
            
            [DisplayName("Initial View Angle")]
            public float InitialViewAngle
            {
                get { return initialViewAngle; }
                set { initialViewAngle = value; }
            }

            [DisplayName("Initial View Scale")]
            public float InitialViewScale
            {
                get { return initialViewScale; }
                // Clamped to at least 0.1, the same lower bound the mouse wheel uses; a stored 0
                // becomes 0.1.
                set { initialViewScale = Math.Max(0.1f, value); }
            }

            [DisplayName("Grid Settings")]
            public GridSettings GridSettings 
            {
                get { return gridSettings; }
                // The setters of the nested settings copy the incoming values into the existing
                // object instead of replacing it, so any holder of the old reference sees the new
                // values, and a null value is ignored.
                set { if (value != null) value.AssignTo(gridSettings); }
            }

            [DisplayName("Lithilogy Settings")]
            public LithologySettings LithologySettings
            {
                get { return lithologySettings; }
                set { if (value != null) value.AssignTo(lithologySettings); }
            }
            
            [Category("Elements settings")]
            [DisplayName("Open hole Settings")]
            public PipeSettings OpenHoleSettings 
            {
                get { return openHoleSettings; }
                set { if (value != null) value.AssignTo(openHoleSettings); }
            }

            [Category("Elements settings")]
            [DisplayName("Casing Settings")]
            public PipeSettings CasingSettings
            {
                get { return casingSettings; }
                set { if (value != null) value.AssignTo(casingSettings); }
            }

            [Category("Elements settings")]
            [DisplayName("Cement Settings")]
            public PipeSettings CementSettings
            {
                get { return cementSettings; }
                set { if (value != null) value.AssignTo(cementSettings); }
            }

            [Category("Elements settings")]
            [DisplayName("Pipe Settings")]
            [SettingsSerializeAs(SettingsSerializeAs.Xml)]
            public PipeSettings PipeSettings
            {
                get { return pipeSettings; }
                set { if (value != null) value.AssignTo(pipeSettings); }
            }

            [Browsable(false)]
            public TransfotmationTool Tool
            {
                get { return tool; }
                set { tool = value; }
            }

            /// <summary>
            /// Copies every value into aSettings; the nested settings are copied into the target's
            /// existing objects through their own AssignTo, so the target keeps its instances.
            /// </summary>
            public void AssignTo(WellConstructionControl.Settings aSettings)
            {
                aSettings.backgroundColor = backgroundColor;
                aSettings.InitialViewScale = this.InitialViewScale;
                aSettings.InitialViewAngle = this.InitialViewAngle;
                aSettings.tool = tool;
                this.LithologySettings.AssignTo(aSettings.LithologySettings);
                this.PipeSettings.AssignTo(aSettings.PipeSettings);
                this.OpenHoleSettings.AssignTo(aSettings.OpenHoleSettings);
                this.CasingSettings.AssignTo(aSettings.CasingSettings);
                this.CementSettings.AssignTo(aSettings.CementSettings);
                this.GridSettings.AssignTo(aSettings.GridSettings);
            }

        }

        /// <summary>
        /// Context menu built in InitializeMenuStrip; the Transformation item is found later by its
        /// name "miTransformation".
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip menuStrip;
        private GraphicsDevice graphicsDevice;
        private BasicEffect basicEffect;
        private PresentationParameters presentParams = new PresentationParameters();
        private System.Drawing.Point initialMouseLocation;
        private Settings settings = new Settings();
        /// <summary>
        /// Current view angle in degrees around the vertical axis; GetViewMatrix converts it to
        /// radians.
        /// </summary>
        private float rotationAroundY;
        private Grid grid;
        private ContentManager contentManager;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Sections added through Add, in the order they were added, which is also their drawing
        /// order.
        /// </summary>
        List<CustomPrimitive> elements = new List<CustomPrimitive>();
        /// <summary>
        /// Joining pieces built by JoinOpenHoles; the list is cleared and rebuilt on every call.
        /// </summary>
        List<CustomPrimitive> assistedElements = new List<CustomPrimitive>();
        List<Lithology> lithologies = new List<Lithology>();
        /// <summary>
        /// When false, Add only stores the pipe; EndUpdate sets it back and does the recalculation
        /// once for the whole batch.
        /// </summary>
        bool redraw = true;
        /// <summary>
        /// Camera scale; the camera distance is divided by it, so larger values bring the camera
        /// closer.
        /// </summary>
        float scale = 1.0f;

        /// <summary>
        /// Largest OD and deepest Bottom over all pipes, recomputed in EndUpdate and used for the
        /// grid, the ratio and the caption columns.
        /// </summary>
        float maxOD;
        float bottom;
        /// <summary>
        /// Horizontal exaggeration applied to X and Z by the world matrix; it keeps its previous
        /// value, 0 at first, whenever maxOD or bottom is zero.
        /// </summary>
        float ratio;
        float offsetX;
        float offsetY;

        /// <summary>
        /// Enters the ratio formula in EndUpdate; a change takes effect only at the next EndUpdate.
        /// </summary>
        float diameterToDepthConversionFactor = 1.0f;

        /// <summary>
        /// Order matters: the grid must exist before the device setup assigns its font, and the
        /// settings must be read before the menu checks the saved tool.
        /// </summary>
        public WellConstructionControl()
        {
            this.grid = new Grid(this.settings.GridSettings);
            this.InitializeGraphicsDevice();
            this.ReadSettings();
            this.InitializeMenuStrip();
        }

        private void ReadSettings()
        {
            // A null value from the application settings leaves the defaults in place.
            Settings lSettings = WC3d.Properties.Settings.Default.WCSetting;
            // Values are copied into the current settings object rather than replacing it; the
            // grid was constructed with this same GridSettings object.
            if (lSettings != null)
                lSettings.AssignTo(this._Settings);
            // The live view starts from the saved initial view.
            this.scale = this._Settings.InitialViewScale;
            this.rotationAroundY = this._Settings.InitialViewAngle;
        }

        /// <summary>
        /// The context menu has Transformation, with Rotation and Moving beneath it, then Settings,
        /// Save as, Initial View and Set as Initial View.
        /// </summary>
        private void InitializeMenuStrip()
        {
            this.menuStrip = new System.Windows.Forms.ContextMenuStrip();
            
            System.Windows.Forms.ToolStripMenuItem subItems = new ToolStripMenuItem("Transformation");
            subItems.Name = "miTransformation";
            subItems.ToolTipText = "Determines the kind of transformation of the geometry at right-clicking";
            this.menuStrip.Items.Add(subItems);

            ToolStripMenuItem lSubItem = new ToolStripMenuItem("Rotation");
            // Each tool item is checked from the loaded settings and carries its tool in Tag,
            // which the shared handler reads.
            lSubItem.Checked = this._Settings.Tool == TransfotmationTool.rotate;
            lSubItem.CheckedChanged += new EventHandler(this.Transformation_CheckedChanged);
            lSubItem.Tag = TransfotmationTool.rotate;
            lSubItem.CheckOnClick = true;
            subItems.DropDownItems.Add(lSubItem);
            lSubItem = new ToolStripMenuItem("Moving");
            lSubItem.Checked = this._Settings.Tool == TransfotmationTool.move;
            lSubItem.CheckedChanged += new EventHandler(this.Transformation_CheckedChanged);
            lSubItem.Tag = TransfotmationTool.move;
            lSubItem.CheckOnClick = true;
            subItems.DropDownItems.Add(lSubItem);
            
            subItems = new System.Windows.Forms.ToolStripMenuItem("Settings...");
            subItems.ToolTipText = "Calling form of format settings";
            subItems.Click += new EventHandler(this.Settings_Click);
            this.menuStrip.Items.Add(subItems);

            subItems = new System.Windows.Forms.ToolStripMenuItem("Save as...");
            subItems.ToolTipText = "Save the current view in one of the image formats";
            subItems.Click += new EventHandler(this.SaveAs_Click);
            this.menuStrip.Items.Add(subItems);

            subItems = new System.Windows.Forms.ToolStripMenuItem("Initial View");
            subItems.ToolTipText = "Returns the geometry to its original form";
            subItems.Click += new EventHandler(this.InitialView_Click);
            this.menuStrip.Items.Add(subItems);

            subItems = new System.Windows.Forms.ToolStripMenuItem("Set as Initial View");
            subItems.ToolTipText = "Sets the current scale and rotate of the geometry as Initial View (offset is not used)";
            subItems.Click += new EventHandler(this.SetAsInitialView_Click);
            this.menuStrip.Items.Add(subItems);
            
            // Assigning the strip to ContextMenuStrip makes the control show it on right-click.
            this.ContextMenuStrip = this.menuStrip;

        }

        private void Settings_Click(object sender, EventArgs e)
        {
            Designer.Execute(this);
        }

        private void SaveAs_Click(object sender, EventArgs e)
        {
            // Sized from the current back buffer, so the saved image has the control's client size
            // in pixels.
            ResolveTexture2D texture = new ResolveTexture2D(graphicsDevice, 
                graphicsDevice.PresentationParameters.BackBufferWidth,
                graphicsDevice.PresentationParameters.BackBufferHeight,
                graphicsDevice.PresentationParameters.BackBufferCount, SurfaceFormat.Color);
            using(texture)
            {
                // Captures the frame last drawn into the back buffer before the dialog opens and
                // covers the control.
                graphicsDevice.ResolveBackBuffer(texture);
                SaveFileDialog lDialog = new SaveFileDialog();
                using(lDialog)
                {
                    lDialog.DefaultExt = "png";
                    lDialog.Filter = "Image Files(*.bmp,*.jpg,*.png)|*.bmp;*.jpg;*.png";
                    if (lDialog.ShowDialog() == DialogResult.OK)
                    {
                        string ext = Path.GetExtension(lDialog.FileName);
                        // Strips the leading dot, so "photo.PNG" yields "PNG", which the
                        // case-insensitive parse maps to ImageFileFormat.Png.
                        ext = ext.Remove(0, 1);

                        try
                        {
                            // Any exception from parsing the extension or from saving the file
                            // ends in the same error message.
                            ImageFileFormat ff = (ImageFileFormat)Enum.Parse(typeof(ImageFileFormat), ext, true);
                            texture.Save(lDialog.FileName, ff);
                        }
                        catch
                        {
                            MessageBox.Show(string.Format("Wrong file extension '{0}'!", ext), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        private void InitialView_Click(object sender, EventArgs e)
        {
            // The pan from the Moving tool lives in the projection matrix, so rebuilding the
            // projection here discards it as well.
            this.rotationAroundY = this.settings.InitialViewAngle;
            this.scale = this.settings.InitialViewScale;
            basicEffect.View = GetInitialViewMatrix() ;
            basicEffect.Projection = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(90), 
                this.graphicsDevice.Viewport.AspectRatio, 0.1f, 20000.0f) ;

            this.Refresh() ;
        }

        private void SetAsInitialView_Click(object sender, EventArgs e)
        {
            // Only angle and scale are stored; the whole settings object is then written to the
            // application settings.
            this.settings.InitialViewAngle = this.rotationAroundY;
            this.settings.InitialViewScale = this.scale;

            WC3d.Properties.Settings.Default.WCSetting = settings;
            WC3d.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Makes the tool items act as radio buttons; unchecking an item does nothing, and
        /// unchecking the others below re-enters this handler, which then returns at once.
        /// </summary>
        private void Transformation_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (!item.Checked)
                return;
            this._Settings.Tool = (TransfotmationTool)item.Tag;
            foreach (System.Windows.Forms.ToolStripMenuItem lItem in ((System.Windows.Forms.ToolStripMenuItem)this.menuStrip.Items["miTransformation"]).DropDownItems)
            {
                if (lItem != item) lItem.Checked = false;
            }
            // The chosen tool is saved immediately, so it survives a restart.
            WC3d.Properties.Settings.Default.WCSetting = this.settings;
            WC3d.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// DeviceDisposing is raised while the device still exists, so listeners can release their
        /// resources first; the device is then released last, after the objects created on it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && graphicsDevice != null)
            {
                if (DeviceDisposing != null)
                    DeviceDisposing(this, EventArgs.Empty) ;
                basicEffect.Dispose();
                spriteBatch.Dispose();
                contentManager.Dispose();
                foreach (Lithology lithology in lithologies)
                    lithology.Dispose();
                graphicsDevice.Dispose();
            }
            // Setting the field to null makes OnResize return early after disposal.
            graphicsDevice = null;
            base.Dispose(disposing);
        }

        public Settings _Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Prepares the device and the drawing objects; ResizeRedraw repaints on every resize and
        /// Opaque stops WinForms painting a background over the device output.
        /// </summary>
        private void InitializeGraphicsDevice()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Opaque, true); 

            presentParams.IsFullScreen = false;
            presentParams.BackBufferCount = 1;
            presentParams.SwapEffect = SwapEffect.Discard;
            // A 1x1 back buffer is only a starting size; OnResize resets the device to the client
            // size.
            presentParams.BackBufferWidth = 1;
            presentParams.BackBufferHeight = 1;

            try
            {
                // Reading Handle forces the window handle to exist so the device can present into
                // it.
                graphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, Handle, presentParams);
            }
            catch
            {
                // Any failure of the hardware device falls back to the reference device type.
                graphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Reference , Handle, presentParams);
            }

            if (DeviceCreated != null) DeviceCreated(this, EventArgs.Empty);

            // A single BasicEffect with default lighting is shared by the grid, every section and
            // the lithology.
            basicEffect = new BasicEffect(graphicsDevice, null);
            basicEffect.EnableDefaultLighting();
            basicEffect.PreferPerPixelLighting = true;

            // The ContentManager gets its graphics device from this control through
            // IServiceProvider.
            contentManager = new ContentManager(this);
            // The grid font is loaded only outside design mode.
            if (!DesignMode)
                grid.Font = contentManager.Load<SpriteFont>(@"Content\Arial") ;
            spriteBatch = new SpriteBatch(graphicsDevice);
        }

        /// <summary>
        /// Lays out the captions for the given section types in a vertical column between the
        /// model-space X positions aLeft and aRight, spacing them evenly down the well and
        /// shrinking them if they do not fit.
        /// </summary>
        protected void DrawCaptions(float aLeft, float aRight, SectionType[] aSections)
        {
            // Positions arrive in grid units and are divided into the scene's units, the same way
            // the depth is below.
            aLeft /= grid.scaleFactor;
            aRight /= grid.scaleFactor;
            float sz = aLeft - aRight;
            // Moves both edges 5% of the width inward; e.g. aLeft 100 and aRight 20 give a width
            // of 80 and edges 96 and 24.
            aLeft -= sz * 0.05f;
            aRight += sz * 0.05f;
            // The column's corners are projected to the screen at the surface and at the grid
            // bottom to get its pixel rectangle.
            Vector3 leftTop = this.GraphicsDevice.Viewport.Project(
                new Vector3(aLeft, 0, 0), basicEffect.Projection, basicEffect.View, basicEffect.World);
            Vector3 rightBottom = this.GraphicsDevice.Viewport.Project(
                new Vector3(aRight, -this.Grid.DepthAxis.Bottom / grid.scaleFactor, 0), basicEffect.Projection, basicEffect.View, basicEffect.World);
            // When rotation has mirrored the column on screen its left edge lies right of its
            // right edge, and no captions are drawn.
            if (leftTop.X > rightBottom.X)
                return;

            int cnt = 0;
            float maxHeight = 0;
            float maxWidth = 0;

            // First pass: measures each caption to find the largest width and height and counts
            // the captions with a nonzero height.
            foreach (CustomPrimitive elem in this.elements)
            {
                if (elem is Pipe && Array.IndexOf(aSections, (elem as Pipe).SectionType) != -1 && (elem as Pipe).Settings.ShowCaptions)
                {
                    string format = (elem as Pipe).Settings.DisplayFormat;

                    // The measure-unit placeholders come from the axes; the remaining bracketed
                    // fields in the format are left for the elements.
                    format = format.Replace("[DiameterMU]", this.Grid.DiameterAxis.MeasureUnit);
                    format = format.Replace("[DepthMU]", this.Grid.DepthAxis.MeasureUnit);

                    Vector2 size = elem.GetCaptionSize(grid.Font, rightBottom.X - leftTop.X, format);
                    maxWidth = Math.Max(maxWidth, size.X);
                    cnt += Convert.ToInt32(size.Y > 0);
                    maxHeight = Math.Max(maxHeight, size.Y);
                }
            }
            if (cnt > 0)
            {
                maxHeight *= 1.01f;
                // Shrinks captions only when cnt rows do not fit the column height; e.g. 4
                // captions of 30 px (30.3 after the 1% pad) in 100 px give a scale of about 0.83.
                float lScale = Math.Min(1, (rightBottom.Y - leftTop.Y) / (maxHeight * cnt));
                // A zero or negative column height leaves nothing to draw.
                if (lScale <= 0) return;

                int k = 0;
                // Second pass: k counts only captions DrawCaption reports as drawn, so skipped
                // ones leave no empty slot.
                foreach (CustomPrimitive elem in this.elements)
                {
                    if (elem is Pipe && Array.IndexOf(aSections, (elem as Pipe).SectionType) != -1)
                    {
                        // Divides the column into cnt + 1 equal gaps; with 500 px and 4 captions
                        // the rows fall at 100, 200, 300 and 400 px below the top.
                        float ShiftValue = (rightBottom.Y - leftTop.Y) / (cnt + 1);
                        ShiftValue *= k + 1;

                        if (elem.DrawCaption(basicEffect, spriteBatch, grid.Font, new Vector2(
                            Math.Min(leftTop.X, rightBottom.X),
                            leftTop.Y + ShiftValue),
                            lScale, aLeft)) k++;
                    }
                }
            }
        }

        /// <summary>
        /// Each frame is built entirely on the device and shown with Present; base.OnPaint still
        /// runs afterwards so Paint handlers are raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.graphicsDevice.Clear(this.settings.BackgroundColor); 

            // The grid goes first, then the sections, then the joining pieces and then the
            // captions.
            this.Grid.Draw(basicEffect, this.spriteBatch);

            foreach (CustomPrimitive elem in this.elements)
            {
                // Each element carries its own vertex format, which the device must be given
                // before that element draws.
                this.graphicsDevice.VertexDeclaration = elem.VertexDeclaration;
                elem.Draw(basicEffect);
            }

            foreach (CustomPrimitive elem in this.assistedElements)
            {
                this.graphicsDevice.VertexDeclaration = elem.VertexDeclaration;
                elem.Draw(basicEffect);
            }

            // left side printing
            this.DrawCaptions(this.Grid.DiameterAxis.Width / 2 - (this._Settings.LithologySettings.Visible ? this.Grid.DiameterAxis.Width / 7 : 0), this.maxOD, new SectionType[] { SectionType.Pipe });

            // right side printing
            this.DrawCaptions(-this.maxOD, -this.Grid.DiameterAxis.Width / 2, new SectionType[] { SectionType.OpenHole, SectionType.Casing, SectionType.Cement });

            // The left caption column reserves a seventh of the grid width for the lithology
            // strip, but only while lithology is visible.
            if (this._Settings.LithologySettings.Visible)
                LithologyDraw();

            this.graphicsDevice.Present();
            
            base.OnPaint(e);
        }

        /// <summary>
        /// The lithology strip spans from half the grid width inward by a seventh of the width,
        /// drawn with the initial view matrix.
        /// </summary>
        private void LithologyDraw()
        {
            Matrix Model = this.GetInitialViewMatrix();
            foreach (Lithology lithology in this.lithologies)
            {
                lithology.Draw(basicEffect, this.Grid.DiameterAxis.Width / 2, this.Grid.DiameterAxis.Width / 2 - this.Grid.DiameterAxis.Width / 7, Model);
                lithology.DrawText(basicEffect, this.spriteBatch, this.Grid.Font);
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            // No device means the control is not yet built or is already disposed.
            if (graphicsDevice == null) return;
            if (DeviceResetting != null) DeviceResetting(this, EventArgs.Empty);

            // A minimised or collapsed control has a zero client size, so each side is kept at
            // least 1.
            presentParams.BackBufferWidth = Math.Max(1, this.ClientSize.Width);
            presentParams.BackBufferHeight = Math.Max(1, this.ClientSize.Height);

            // The depth buffer is released before the device reset and recreated afterwards at the
            // new size with 24-bit depth.
            if (graphicsDevice.DepthStencilBuffer != null)
            {
                graphicsDevice.DepthStencilBuffer.Dispose();
                graphicsDevice.DepthStencilBuffer = null;
            }
            graphicsDevice.Reset(presentParams);

            if (DeviceReset != null) DeviceReset(this, EventArgs.Empty);

            graphicsDevice.DepthStencilBuffer = new DepthStencilBuffer(graphicsDevice, presentParams.BackBufferWidth,
                presentParams.BackBufferHeight, DepthFormat.Depth24);
            // EndUpdate rebuilds the projection with the new aspect ratio and the view for the new
            // viewport size.
            this.EndUpdate();

            base.OnResize(e);
        }

        public float DiameterToDepthConversionFactor
        {
            get { return diameterToDepthConversionFactor; }
            set { diameterToDepthConversionFactor = value; }
        }

        /// <summary>
        /// Returns the shared settings object for the section type, or null for any other value.
        /// </summary>
        public PipeSettings GetSettings(SectionType aSection)
        {
            switch (aSection)
            {
                case SectionType.Pipe:
                    return this._Settings.PipeSettings;
                case SectionType.Casing:
                    return this._Settings.CasingSettings;
                case SectionType.OpenHole:
                    return this._Settings.OpenHoleSettings;
                case SectionType.Cement:
                    return this._Settings.CementSettings;
            }
            return null;
        }

        public Pipe Add(SectionType aSection, double aOD, double aID, double aTop, double aBottom)
        {
            // Sizes are converted to float and given the grid's scale factor along with the
            // section's settings object.
            Pipe pipe = new Pipe(this.GetSettings(aSection), this.graphicsDevice, (float)aOD, (float)aID, (float)aTop, (float)aBottom, this.Grid.scaleFactor);
            pipe.SectionType = aSection;
            elements.Add(pipe);
            // Outside a BeginUpdate/EndUpdate batch each Add recalculates everything; inside one
            // it only stores the pipe.
            if (redraw)
            {
                this.EndUpdate();
                this.Invalidate();
            }
            return pipe;
        }

        /// <summary>
        /// Builds joining pieces between consecutive open hole sections in depth order and a
        /// closing cap under the deepest one, so separate open holes are drawn as one continuous
        /// hole.
        /// </summary>
        public void JoinOpenHoles()
        {
            assistedElements.Clear();
            List<Pipe> lst = new List<Pipe>();
            
            foreach (CustomPrimitive elem in elements)
            {
                if (elem is Pipe && (elem as Pipe).SectionType == SectionType.OpenHole)
                    lst.Add(elem as Pipe);
            }

            // With a single open hole the loop below does not run, so neither a join nor a cap is
            // made.
            if (lst.Count > 0)
            {
                // Sorted by mid depth, shallowest first, through Comparison.
                lst.Sort(this.Comparison);
                for (int i = 1; i < lst.Count; i++)
                {
                    // The join runs from the previous section's bottom to the current top plus the
                    // current wall thickness times ratio, going from the previous OD down to the
                    // current OD.
                    Pipe pipe = 
                        new Pipe(
                        this.GetSettings(SectionType.OpenHole), 
                        this.graphicsDevice, 
                        lst[i - 1].OD, lst[i].OD, 
                        lst[i - 1].Bottom, 
                        lst[i].Top + (lst[i].OD - lst[i].ID) * ratio, grid.scaleFactor);
                    pipe.SectionType = SectionType.OpenHole;
                    assistedElements.Add(pipe);
                    if (i == lst.Count - 1)
                    {
                        // Below the deepest open hole a piece with ID 0 and a height of 0.5 is
                        // added as a cap.
                        Pipe pipe2 = new Pipe(
                           this.GetSettings(SectionType.OpenHole),
                           this.graphicsDevice,
                           lst[i].OD, 
                           0, 
                           lst[i].Bottom,
                           lst[i].Bottom + 0.5f, grid.scaleFactor);
                        pipe2.SectionType = SectionType.OpenHole;
                        assistedElements.Add(pipe2);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a lithology band whose texture is made from a System.Drawing image; it does not
        /// invalidate, so it appears at the next paint.
        /// </summary>
        public void AddLithology(Image aImage, double aTop, double aBottom, string aName)
        {
            // The image is written as PNG into memory and rewound so that Texture2D.FromFile can
            // read it as if from a file.
            MemoryStream mem = new MemoryStream();
            aImage.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
            mem.Position = 0;
            Texture2D texture = Texture2D.FromFile(this.graphicsDevice, mem);

            // Every lithology is given the same LithologySettings object from the control's
            // settings.
            lithologies.Add(new Lithology(this._Settings.LithologySettings, 
                texture,
                (float)aTop,
                (float)aBottom, 
                aName,
                grid.scaleFactor));

        }

        /// <summary>
        /// Call before adding several sections and finish with EndUpdate, so the recalculation runs
        /// once.
        /// </summary>
        public void BeginUpdate()
        {
            redraw = false;
        }

        /// <summary>
        /// Recomputes everything derived from the sections and invalidates; Add and OnResize also
        /// call it.
        /// </summary>
        public void EndUpdate()
        {
            redraw = true;
            // Only Pipe elements count towards the largest OD and the deepest bottom.
            maxOD = 0;
            bottom = 0;
            foreach (CustomPrimitive elem in this.elements)
            {
                if (elem is Pipe)
                {
                    maxOD = Math.Max(maxOD, (elem as Pipe).OD);
                    bottom = Math.Max(bottom, (elem as Pipe).Bottom);
                }
            }
            ///////////////// Grid
            this.Grid.DiameterAxis.SetDiameter(maxOD);
            // The grid must be set before GetViewMatrix, which reads the depth axis bottom and the
            // axis margins.
            this.Grid.DepthAxis.SetDepth(bottom);
            this.Grid.Set(bottom, maxOD * 5);
            //////////////// end of Grid

            if (maxOD != 0 && bottom != 0)
                ratio = 1.0f/(float)(Math.Log(bottom / maxOD * this.DiameterToDepthConversionFactor, 1.8) * maxOD *
                this.DiameterToDepthConversionFactor / bottom);
            // The ratio above is 1 / (log base 1.8 of bottom/maxOD times the factor, multiplied by
            // maxOD times the factor / bottom); with bottom 1000, maxOD 10 and a factor of 1 this
            // is 1 / (7.83 × 0.01), about 12.8. It must be set before JoinOpenHoles, which uses
            // it.
            this.JoinOpenHoles();
            
            // Only X and Z are scaled by the ratio, so diameters are exaggerated while depth keeps
            // its scale.
            basicEffect.World = Matrix.Identity * Matrix.CreateScale(ratio, 1, ratio);
            
            // The view uses the current angle and scale, not the initial ones, so a resize keeps
            // the user's rotation and zoom.
            basicEffect.View = this.GetViewMatrix(this.rotationAroundY , scale);

            basicEffect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(90),
                this.graphicsDevice.Viewport.AspectRatio, 0.1f, 20000.0f);
            this.Invalidate();
        }

        /// <summary>
        /// Used by Initial View and by the lithology drawing.
        /// </summary>
        public Matrix GetInitialViewMatrix()
        {
            return this.GetViewMatrix(this.settings.InitialViewAngle, this.settings.InitialViewScale);
        }

        /// <summary>
        /// Places the camera on a circle around the vertical axis at mid depth, far enough away for
        /// the whole grid to fit, and looks at the centre of the well.
        /// </summary>
        public Matrix GetViewMatrix(float aAngle, float aScale)
        {
            float aspectRatio = this.graphicsDevice.Viewport .AspectRatio;
            // With the 90 degree field of view the visible half-height equals the camera distance,
            // so half the depth is the distance needed; it is enlarged by the share of the
            // viewport left after the axis margins, e.g. 600 / (600 − 2×50) = 1.2.
            float f2 = this.Grid.DepthAxis.Bottom / 2 * ((float)this.graphicsDevice.Viewport.Height / (this.graphicsDevice.Viewport.Height - this.Grid.DiameterAxis.AdditionalSize * 2)) ;
            // The horizontal fit uses half the grid width scaled by the ratio and divided by the
            // aspect ratio, with the same margin correction for width.
            float f1 = (this.Grid.DiameterAxis.Width / 2) * this.ratio / aspectRatio ;
            f1 *= (float)this.graphicsDevice.Viewport.Width / (this.graphicsDevice.Viewport.Width - this.Grid.DepthAxis.AdditionalSize * 2);
            aAngle = MathHelper.ToRadians(aAngle);
            // The larger of the two distances fits both directions; it is negative, so at angle 0
            // the camera sits on the negative Z side.
            float z = - Math.Max(f2, f1) ;

            // scale
            z /= aScale;
            // Dividing by the scale moves the camera closer when the scale is above 1, and
            // dividing by scaleFactor matches the scene's units.
            z /= grid.scaleFactor;

            return Matrix.CreateLookAt(new
                Vector3(z* (float)Math.Sin(aAngle),
                - this.Grid.DepthAxis.Bottom / 2 / grid.scaleFactor, 
                z* (float)Math.Cos(aAngle)), 
                new Vector3(0, -this.Grid.DepthAxis.Bottom / 2 / grid.scaleFactor, 0), Vector3.Up); 
        }

        /// <summary>
        /// Clicking gives the control focus, which the mouse wheel handler requires.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            this.Select();
            base.OnMouseClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The left-button press records where a rotate or move drag starts.
            if (e.Button == MouseButtons.Left)
                this.initialMouseLocation = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // With the zoom tool a left drag does nothing but repaint.
                if (_Settings.Tool != TransfotmationTool.zoom)
                {
                    if (_Settings.Tool == TransfotmationTool.rotate)
                    {
                        // The grid width is projected at angle 0 to find its on-screen width for
                        // the current scale.
                        Matrix View = this.GetViewMatrix (0, this.scale);
                        Vector3 p1 = this.graphicsDevice.Viewport.Project(new Vector3(this.Grid.Width / 2 / grid.scaleFactor, 0.5f, 0), basicEffect.Projection, View, basicEffect.World);
                        Vector3 p2 = this.graphicsDevice.Viewport.Project(new Vector3(-this.Grid.Width / 2 / grid.scaleFactor, 0.5f, 0), basicEffect.Projection, View, basicEffect.World);
                        // Dragging across the grid's projected width turns the view 180 degrees;
                        // e.g. a 100 px drag over a 400 px wide grid adds 45 degrees.
                        this.rotationAroundY += 180 * (initialMouseLocation.X - e.Location.X) / (-(p1.X - p2.X));
                        basicEffect.View = this.GetViewMatrix (this.rotationAroundY, this.scale);
                        initialMouseLocation = e.Location;
                    } 
                    else if (_Settings.Tool == TransfotmationTool.move)
                    {
                        // Panning measures the drag as fractions of the projected grid width and
                        // height at angle 0.
                        Matrix View = this.GetViewMatrix (0, this.scale);
                        Vector3 p1 = this.graphicsDevice.Viewport.Project(new Vector3(this.Grid.Width / 2 / grid.scaleFactor, 0, 0), basicEffect.Projection, View, basicEffect.World);
                        Vector3 p2 = this.graphicsDevice.Viewport.Project(new Vector3(-this.Grid.Width / 2 / grid.scaleFactor, 0, 0), basicEffect.Projection, View, basicEffect.World);
                        float dx = (initialMouseLocation.X - e.Location.X) / (-(p1.X - p2.X));
                        offsetX += this.Grid.Width * dx / grid.scaleFactor * scale;
                        p1 = this.graphicsDevice.Viewport.Project(new Vector3(0, 0, 0), basicEffect.Projection, View, basicEffect.World);
                        p2 = this.graphicsDevice.Viewport.Project(new Vector3(0, this.Grid.Height  / grid.scaleFactor, 0), basicEffect.Projection, View, basicEffect.World);
                        float dy = (initialMouseLocation.Y - e.Location.Y) / (-(p1.Y - p2.Y));

                        initialMouseLocation = e.Location;

                        // The pan is folded into the projection matrix as a translation, so it
                        // adds up over drags and lasts until the projection is rebuilt.
                        basicEffect.Projection = basicEffect.Projection *
                            Matrix.CreateTranslation(-this.Grid.Width * dx / grid.scaleFactor * scale * (float)Math.Sin(MathHelper.ToRadians(45)), -this.Grid.Height / grid.scaleFactor * dy * scale / ratio, 0);
                    }
                }
                // Any left-button drag repaints.
                this.Invalidate();
            }
            // Always call the base event
            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel works only while the control has focus, which a click gives it.
            if (this.Focused)
            {
                // One notch of 120 changes the scale by 0.12, and the result never goes below 0.1.
                this.scale = Math.Max(0.1f, this.scale - (float)e.Delta / 1000);
                this.basicEffect.View = this.GetViewMatrix(this.rotationAroundY, this.scale);
                this.Invalidate();
            }
            // Always call the base event
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Orders pipes by mid depth, (Top + Bottom) / 2, ascending, with the larger OD first when
        /// mid depths match; if either value is not a Pipe it returns 0.
        /// </summary>
        public int Comparison<T>(T x, T y)
        {
            if (!(x is Pipe) || !(y is Pipe)) return 0;
            Pipe px = x as Pipe;
            Pipe py = y as Pipe;
            if ((px.Bottom + px.Top) / 2 > (py.Bottom + py.Top) / 2)
                return 1;
            if ((px.Bottom + px.Top) / 2 == (py.Bottom + py.Top) / 2)
                return px.OD > py.OD ? -1 : 1;
            return -1;
        }

        #region events

        /// <summary>
        /// The device service events, raised on creation, before and after a resize reset, and
        /// before disposal.
        /// </summary>
        public event EventHandler DeviceCreated;
        public event EventHandler DeviceDisposing;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;

        #endregion

        #region IGraphicsDeviceService Members

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }
        public Grid Grid
        {
            get { return grid; }
        }
        /// <summary>
        /// Returns the control itself whatever service type is requested.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return this;
        }

        #endregion
    }
}
