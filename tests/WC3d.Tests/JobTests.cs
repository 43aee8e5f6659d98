/*
 * Tests the control end to end, one job per test, on the form ControlTest provides. Each test
 * builds state through public calls, menu items, dialogs answered by OnDialog, or the reflected
 * mouse handlers. It then checks public results alongside private fields read by name. Many tests
 * start from BuildWell's five sections, and their expected numbers follow from its depths and
 * diameters. Settings tests save or reload the persisted user settings and check a fresh control
 * from NewForm; the base class disposes that control and restores the settings afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace WC3d.Tests
{
    /// <summary>
    /// One test a job, through the control as a program uses it.
    /// </summary>
    public class JobTests : ControlTest
    {
        [Fact]
        public void HostTheControl()
        {
            // The viewport follows the 800×600 client area set in NewForm.
            Assert.Equal(800, control.GraphicsDevice.Viewport.Width);
            Assert.Equal(600, control.GraphicsDevice.Viewport.Height);
            Assert.True(control.Grid.Font.MeasureString("Depth").X > 0);
            Assert.Equal(new[] { "Transformation", "Settings...", "Save as...", "Initial View", "Set as Initial View" },
                control.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(aItem => aItem.Text));
            // Rotation is the checked drag tool for the settings this run starts with.
            Assert.True(MenuItem("Rotation").Checked);
            Assert.False(MenuItem("Moving").Checked);

            control.AddLithology(new Bitmap(3, 5), 100, 300, "Sand");
            // The texture is fetched before Dispose, to check afterwards that disposing the
            // control also disposed the lithology's texture.
            Texture2D lSand = Field<Texture2D>(Field<System.Collections.IList>(control, "lithologies")[0], "image");
            control.Dispose();
            Assert.True(control.IsDisposed);
            Assert.True(Effect.IsDisposed);
            Assert.True(lSand.IsDisposed);
            // A second Dispose on an already disposed control must not throw.
            control.Dispose();
        }

        [Fact]
        public void BuildAWell()
        {
            Pipe[] lPipes = BuildWell();

            Assert.Equal(SectionType.Casing, lPipes[0].SectionType);
            Assert.Equal(61 * 4, lPipes[0].vertices.Length);
            BoundingBox lBox = lPipes[0].GetBoundingBox();
            // Geometry is drawn at 1:100, with depth pointing down. The casing's 800 m bottom
            // gives Y = −8, and its 245 mm OD gives Z = 2.45.
            Assert.Equal(-8f, lBox.Min.Y, 3);
            Assert.Equal(2.45f, lBox.Max.Z, 3);
            // The smallest Z comes from the 225 mm ID at 100°: −2.25 × cos 100° ≈ 0.391.
            Assert.Equal(-2.25f * Math.Cos(Math.PI * 100 / 180), lBox.Min.Z, 3);
            // The depth axis reaches 2250 for a well whose deepest section ends at 2200, and the
            // diameter axis is 1500 wide.
            Assert.Equal(2250f, control.Grid.DepthAxis.Bottom);
            Assert.Equal(1500f, control.Grid.DiameterAxis.Width);
            Assert.NotEqual(Matrix.Identity, Effect.View);

            // An Add outside BeginUpdate/EndUpdate extends the axis at once, here to 3000.
            control.Add(SectionType.OpenHole, 120, 100, 2200, 3000);
            Assert.Equal(3000f, control.Grid.DepthAxis.Bottom);
        }

        [Fact]
        public void JoinOpenHoles()
        {
            BuildWell();
            Pipe[] lJoins = Field<System.Collections.IList>(control, "assistedElements").Cast<Pipe>().ToArray();

            Assert.Equal(2, lJoins.Length);
            // The first join links the two stepped open holes. It starts at 1600 with the upper
            // hole's 216 OD and the lower hole's 152 OD as its ID.
            Assert.Equal(new[] { 216f, 152f, 1600f }, new[] { lJoins[0].OD, lJoins[0].ID, lJoins[0].Top });
            // Its height is (152 − 140) × ratio, the lower hole's wall thickness scaled by the
            // control's ratio field.
            Assert.Equal(1600f + (152f - 140f) * Field<float>(control, "ratio"), lJoins[0].Bottom, 3);
            // The second join caps the bottom hole: solid (ID 0), from 2200 to 2200.5.
            Assert.Equal(new[] { 152f, 0f, 2200f, 2200.5f }, new[] { lJoins[1].OD, lJoins[1].ID, lJoins[1].Top, lJoins[1].Bottom });
            Assert.All(lJoins, aJoin => Assert.Equal(SectionType.OpenHole, aJoin.SectionType));
        }

        [Fact]
        public void Captions()
        {
            Pipe[] lPipes = BuildWell();
            // Cement captions are switched off, so the cement section's caption must be null once
            // Refresh has rebuilt the captions.
            control._Settings.CementSettings.ShowCaptions = false;
            control.Refresh();

            Assert.Equal("Casing: 245mm, 0-800m", Caption(lPipes[0]));
            Assert.Null(Caption(lPipes[1]));
            Assert.Equal("Open Hole: 200mm, 800-1600m", Caption(lPipes[2]));
            // A named pipe shows its name, both diameters and only its bottom depth.
            Assert.Equal("Tubing: 89x76mm, 2100m", Caption(lPipes[4]));
        }

        private static string Caption(Pipe aPipe)
        {
            string lCaption = Field<string>(aPipe, "caption");
            // Collapses runs of whitespace, line breaks included, to single spaces, so a
            // multi-line caption compares as one line.
            return lCaption == null ? null : Regex.Replace(lCaption, @"\s+", " ").Trim();
        }

        [Fact]
        public void Grid()
        {
            WellConstructionControl.Settings lHidden = new WellConstructionControl.Settings();
            lHidden.GridSettings.Visible = false;
            // Set before NewForm, so the new control starts with the grid hidden and never creates
            // the grid's vertex declaration.
            WC3d.Properties.Settings.Default.WCSetting = lHidden;
            WellConstructionControl lHiding;
            NewForm(out lHiding).Refresh();
            Assert.Null(Field<VertexDeclaration>(lHiding.Grid, "vertexDeclaration"));

            BuildWell();
            control.Refresh();

            // These counts hold for the axis ranges that BuildWell produces.
            Assert.Equal(20, control.Grid.DepthAxis.linesVertices.Length);
            Assert.Equal(14, control.Grid.DiameterAxis.linesVertices.Length);
            Assert.Equal("Depth (m)", control.Grid.DepthAxis.Caption);
            Assert.Equal("Diameter (mm)", control.Grid.DiameterAxis.Caption);
            Assert.NotNull(Field<VertexDeclaration>(control.Grid, "vertexDeclaration"));
        }

        [Fact]
        public void Lithology()
        {
            BuildWell();
            control.AddLithology(WC3d.Lithology.GetWaterImage(), 1400, 1800, "Water");
            control.AddLithology(new Bitmap(3, 5), 100, 300, "Sand");
            Lithology[] lLayers = Field<System.Collections.IList>(control, "lithologies").Cast<Lithology>().ToArray();
            control._Settings.LithologySettings.Visible = false;
            control.Refresh();
            // While lithology is hidden, the water band's vertex 3 stays at Y = 0.
            Assert.Equal(0f, Field<VertexPositionNormalTexture[]>(lLayers[0], "vertices")[3].Position.Y);

            control._Settings.LithologySettings.Visible = true;
            control.Refresh();

            Texture2D lWater = Field<Texture2D>(lLayers[0], "image");
            Texture2D lSand = Field<Texture2D>(lLayers[1], "image");
            Assert.Equal(new[] { 16, 16, 3, 5 }, new[] { lWater.Width, lWater.Height, lSand.Width, lSand.Height });
            VertexPositionNormalTexture[] lWaterBand = Field<VertexPositionNormalTexture[]>(lLayers[0], "vertices");
            VertexPositionNormalTexture[] lSandBand = Field<VertexPositionNormalTexture[]>(lLayers[1], "vertices");
            // Once visible, the water band spans 1400 to 1800, and 1800 at 1:100 gives Y = −18.
            Assert.Equal(-18f, lWaterBand[3].Position.Y, 3);
            // 7.5 is half the 1500-wide diameter axis at 1:100.
            Assert.Equal(7.5f, lWaterBand[0].Position.X, 3);
            Assert.True(lWaterBand[1].TextureCoordinate.X > 0);
            // Texture coordinates scale inversely with image width, so both bands cover the same
            // number of pixels: u × 16 for water equals u × 3 for sand.
            Assert.Equal(lWaterBand[1].TextureCoordinate.X * 16, lSandBand[1].TextureCoordinate.X * 3, 2);
        }

        [Fact]
        public void PickTheDragTool()
        {
            MenuItem("Moving").PerformClick();

            Assert.Equal(TransfotmationTool.move, control._Settings.Tool);
            Assert.False(MenuItem("Rotation").Checked);
            // Reload reads the settings back from storage, showing the menu click saved the tool
            // and did not only keep it in memory.
            WC3d.Properties.Settings.Default.Reload();
            Assert.Equal(TransfotmationTool.move, WC3d.Properties.Settings.Default.WCSetting.Tool);
        }

        [Fact]
        public void TurnMoveAndZoom()
        {
            BuildWell();
            Matrix lView = Effect.View;
            Matrix lProjection = Effect.Projection;

            Drag(TransfotmationTool.rotate, 50);
            Assert.NotEqual(lView, Effect.View);
            Assert.Equal(lProjection, Effect.Projection);
            // A rotate drag changes only the view, which must equal GetViewMatrix for the new
            // angle at scale 1.
            Assert.Equal(control.GetViewMatrix(Field<float>(control, "rotationAroundY"), 1), Effect.View);

            lView = Effect.View;
            // A move drag changes only the projection.
            Drag(TransfotmationTool.move, 50);
            Assert.Equal(lView, Effect.View);
            Assert.NotEqual(lProjection, Effect.Projection);

            control.Focus();
            Mouse("OnMouseWheel", MouseButtons.None, 0, 0, 5000);
            // A 5000 wheel delta, far beyond one 120-unit notch, must leave scale exactly at 0.1.
            Assert.Equal(0.1f, Field<float>(control, "scale"));
        }

        [Fact]
        public void InitialView()
        {
            BuildWell();
            Drag(TransfotmationTool.rotate, 50);

            MenuItem("Initial View").PerformClick();

            Assert.Equal(control.GetInitialViewMatrix(), Effect.View);
            // Initial View resets both the view matrix and the rotation angle, here to 0.
            Assert.Equal(0f, Field<float>(control, "rotationAroundY"));
        }

        [Fact]
        public void SetAsInitialView()
        {
            BuildWell();
            Drag(TransfotmationTool.rotate, 50);
            float lAngle = Field<float>(control, "rotationAroundY");

            MenuItem("Set as Initial View").PerformClick();

            // The drag must have turned the view, otherwise storing the angle would prove nothing.
            Assert.NotEqual(0f, lAngle);
            Assert.Equal(lAngle, control._Settings.InitialViewAngle);
            WC3d.Properties.Settings.Default.Reload();
            Assert.Equal(lAngle, WC3d.Properties.Settings.Default.WCSetting.InitialViewAngle);
        }

        [Fact]
        public void FormatSettings()
        {
            Pipe[] lPipes = BuildWell();
            // The pipe's positions are captured first, to show that the new display angle rebuilds
            // its geometry.
            Vector3[] lGeometry = lPipes[4].vertices.Select(aVertex => aVertex.Position).ToArray();
            OnDialog("Settings", aDialog =>
            {
                // The dialog edits the object shown in its PropertyGrid, and OK applies those
                // edits to the control.
                WellConstructionControl.Settings lEdited = (WellConstructionControl.Settings)aDialog.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                lEdited.PipeSettings.DisplayAngle = 90;
                lEdited.PipeSettings._Color = System.Drawing.Color.Red;
                lEdited.PipeSettings.ShowCaptions = false;
                lEdited.GridSettings.DepthAxisCaption = "TVD ([DepthMU])";
                lEdited.CasingSettings.Transparency = 50;
                ((Button)Find(aDialog, "OK")).PerformClick();
            });

            MenuItem("Settings...").PerformClick();

            Assert.NotEqual(lGeometry, lPipes[4].vertices.Select(aVertex => aVertex.Position).ToArray());
            Assert.Equal(new Microsoft.Xna.Framework.Graphics.Color(255, 0, 0, 255), lPipes[4].Color);
            Assert.Equal(Vector2.Zero, lPipes[4].GetCaptionSize(control.Grid.Font, 1000, "[Name]"));
            // The [DepthMU] placeholder expands to the depth axis unit, m.
            Assert.Equal("TVD (m)", control.Grid.DepthAxis.Caption);
            Assert.Equal(BlendFunction.Add, control.GraphicsDevice.RenderState.AlphaBlendOperation);
            WellConstructionControl lNext;
            NewForm(out lNext);
            // A control made afterwards sees the edits, so OK also persisted them. The stored
            // caption keeps its placeholder unexpanded.
            Assert.Equal(90f, lNext._Settings.PipeSettings.DisplayAngle);
            Assert.False(lNext._Settings.PipeSettings.ShowCaptions);
            Assert.Equal("TVD ([DepthMU])", lNext._Settings.GridSettings.DepthAxisCaption);
        }

        [Fact]
        public void FormatSettingsCancelled()
        {
            OnDialog("Settings", aDialog =>
            {
                WellConstructionControl.Settings lEdited = (WellConstructionControl.Settings)aDialog.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                lEdited.PipeSettings.DisplayAngle = 90;
                lEdited.GridSettings.DepthAxisCaption = "TVD";
                ((Button)Find(aDialog, "Cancel")).PerformClick();
            });

            MenuItem("Settings...").PerformClick();

            // Cancel leaves the settings and the derived axis caption as they were before the
            // dialog.
            Assert.Equal(220f, control._Settings.PipeSettings.DisplayAngle);
            Assert.Equal("Depth (m)", control.Grid.DepthAxis.Caption);
        }

        [Fact]
        public void SaveTheView()
        {
            // A unique temporary name, so runs never collide with an existing file.
            string lFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            SaveAs(lFile);
            try
            {
                using (Image lImage = Image.FromFile(lFile))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, lImage.RawFormat);
                    // The saved image has the back buffer's 800×600 size.
                    Assert.Equal(new Size(800, 600), lImage.Size);
                }
            }
            finally
            {
                // Deleted even when an assertion fails.
                File.Delete(lFile);
            }
        }

        [Fact]
        public void Resize()
        {
            BuildWell();
            Matrix lView = Effect.View;

            form.ClientSize = new Size(640, 400);
            // DoEvents lets the resize reach the control, which resets the device to the new
            // back-buffer size and rebuilds the view.
            Application.DoEvents();

            Assert.Equal(640, control.GraphicsDevice.Viewport.Width);
            Assert.Equal(400, control.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.NotEqual(lView, Effect.View);
        }

        [Fact]
        public void SettingsAcrossRuns()
        {
            WellConstructionControl.Settings lSaved = new WellConstructionControl.Settings();
            lSaved.Tool = TransfotmationTool.move;
            lSaved.InitialViewAngle = 30;
            lSaved.InitialViewScale = 2;
            lSaved.CasingSettings.DisplayFormat = "[Name]";
            WC3d.Properties.Settings.Default.WCSetting = lSaved;
            // Saved and reloaded, so the next control reads these values from storage.
            WC3d.Properties.Settings.Default.Save();
            WC3d.Properties.Settings.Default.Reload();

            WellConstructionControl lNext;
            NewForm(out lNext);

            Assert.True(MenuItem("Moving", lNext).Checked);
            // The stored initial angle and scale are applied when the control starts.
            Assert.Equal(30f, Field<float>(lNext, "rotationAroundY"));
            Assert.Equal(2f, Field<float>(lNext, "scale"));
            Assert.Equal("[Name]", lNext._Settings.CasingSettings.DisplayFormat);
        }

        [Fact]
        public void EnumDescriptions()
        {
            // The TypeConverter attribute on SectionType supplies DescEnumConverter, which maps
            // each value to its Description text and back.
            TypeConverter lConverter = TypeDescriptor.GetConverter(typeof(SectionType));

            Assert.IsType<DescEnumConverter>(lConverter);
            Assert.Equal("Open Hole", lConverter.ConvertToString(SectionType.OpenHole));
            Assert.Equal(SectionType.OpenHole, lConverter.ConvertFromString("Open Hole"));
            Assert.Equal("Open Hole", DescEnumConverter.GetDescription(typeof(SectionType), SectionType.OpenHole));
        }

        [Fact]
        public void DepthToDiameterRatio()
        {
            BuildWell();
            float lWidth = SectionWidth();

            control.DiameterToDepthConversionFactor = 4;
            // The new factor is applied by EndUpdate.
            control.EndUpdate();

            Assert.True(SectionWidth() < lWidth);
        }

        private float SectionWidth()
        {
            // Projects X = 1 through the world matrix, with identity view and projection, onto the
            // 800-wide viewport: X = 1 lands at 800 and X = 0.5 at 600. A narrower diameter scale
            // therefore gives a smaller screen X.
            return control.GraphicsDevice.Viewport.Project(new Vector3(1, 0, 0), Matrix.Identity, Matrix.Identity, Effect.World).X;
        }
    }
}
