/*
 * xUnit tests that check the numeric rules, clamps, ordering and error paths of the well
 * construction view. Each test drives the shared `control` inherited from ControlTest, adds
 * sections with Add and then reads the results back. Private state and dialogs are reached through
 * the inherited helpers Field, OnDialog and SaveAs. Settings tests build their own settings
 * objects instead of using the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace WC3d.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : ControlTest
    {
        [Fact]
        public void ScaleStepsAndAxes()
        {
            // 1000 over 10 steps gives 100. 2200 over 10 would be 220 but comes back as 250, and
            // on Grid 3000 over 10 would be 300 but comes back as 500, so the step is raised to a
            // rounder value. A zero range gives a zero step rather than failing.
            Assert.Equal(100f, Axis.GetScaleStep(1000, 10));
            Assert.Equal(250f, Axis.GetScaleStep(2200, 10));
            Assert.Equal(500f, WC3d.Grid.GetScaleStep(3000, 10));
            Assert.Equal(0f, Axis.GetScaleStep(0, 10));

            // SetDepth moves Bottom to exactly the given depth, including zero.
            control.Grid.DepthAxis.SetDepth(1000);
            Assert.Equal(1000f, control.Grid.DepthAxis.Bottom);
            control.Grid.DepthAxis.SetDepth(0);
            Assert.Equal(0f, control.Grid.DepthAxis.Bottom);
            // A diameter of 100 gives a width of 500, so the width is five times the diameter
            // here, and zero stays zero.
            control.Grid.DiameterAxis.SetDiameter(100);
            Assert.Equal(500f, control.Grid.DiameterAxis.Width);
            control.Grid.DiameterAxis.SetDiameter(0);
            Assert.Equal(0f, control.Grid.DiameterAxis.Width);
        }

        [Fact]
        public void SettingsClamps()
        {
            PipeSettings lPipe = new PipeSettings();
            LithologySettings lLithology = new LithologySettings();
            WellConstructionControl.Settings lSettings = new WellConstructionControl.Settings();

            // DisplayAngle is held to 10..360 and pipe Transparency to 1..100. Lithology
            // Transparency shares the lower bound of 1, and a zero InitialViewScale is raised to
            // 0.1.
            lPipe.DisplayAngle = 5;
            Assert.Equal(10f, lPipe.DisplayAngle);
            lPipe.DisplayAngle = 400;
            Assert.Equal(360f, lPipe.DisplayAngle);
            lPipe.Transparency = 0;
            Assert.Equal(1, lPipe.Transparency);
            lPipe.Transparency = 150;
            Assert.Equal(100, lPipe.Transparency);
            lLithology.Transparency = -5;
            Assert.Equal(1, lLithology.Transparency);
            lSettings.InitialViewScale = 0;
            Assert.Equal(0.1f, lSettings.InitialViewScale);
        }

        [Fact]
        public void FullRingIsClosed()
        {
            // For an OD of 100, the closed ring's bounding box still spans -1 to 1 on Z. Every
            // index must stay inside the vertex array, so joining the last segment back to the
            // first must not point past the end.
            control._Settings.PipeSettings.DisplayAngle = 360;
            Pipe lPipe = control.Add(SectionType.Pipe, 100, 80, 0, 1000);

            Assert.Equal(-1f, lPipe.GetBoundingBox().Min.Z, 3);
            Assert.Equal(1f, lPipe.GetBoundingBox().Max.Z, 3);
            Assert.All(lPipe.indexes, aIndex => Assert.InRange(aIndex, 0, lPipe.vertices.Length - 1));
        }

        [Fact]
        public void FillCaption()
        {
            control.BeginUpdate();
            Pipe lPipe = control.Add(SectionType.OpenHole, 216, 200, 800, 1600);
            // Each bracketed tag is replaced and the text between tags is kept. Without a Name,
            // [Name] becomes "Open Hole", and [Length] is Bottom minus Top: 1600 - 800 = 800.
            string lCaption = "[Name] [OD] [ID] [Top] [Bottom] [Length]";

            lPipe.FillCaption(ref lCaption);
            Assert.Equal("Open Hole 216 200 800 1600 800", lCaption);

            // Once set, Name replaces the default text for [Name].
            lPipe.Name = "Hole";
            lCaption = "[Name]:";
            lPipe.FillCaption(ref lCaption);
            Assert.Equal("Hole:", lCaption);
        }

        [Fact]
        public void WrapText()
        {
            SpriteFont lFont = control.Grid.Font;

            // The width is one pixel more than "aaa bbb ", so "ccc " goes to a second line, and
            // every word keeps a trailing space. A width of 1 fits no word, so a line break comes
            // before the first word.
            Assert.Equal("aaa bbb \nccc ", CustomPrimitive.WrapText(lFont, "aaa bbb ccc", lFont.MeasureString("aaa bbb ").X + 1));
            Assert.Equal("\naaa ", CustomPrimitive.WrapText(lFont, "aaa", 1));
        }

        [Fact]
        public void SectionsOrderByMidDepthThenWidestFirst()
        {
            control.BeginUpdate();
            Pipe lDeep = control.Add(SectionType.OpenHole, 152, 140, 1600, 2200);
            Pipe lNarrow = control.Add(SectionType.Casing, 245, 225, 0, 800);
            Pipe lWide = control.Add(SectionType.Cement, 295, 245, 0, 800);
            List<Pipe> lList = new List<Pipe> { lDeep, lNarrow, lWide };
            Pipe[] lArray = lList.ToArray();

            // Both sections at 0..800 have a mid depth of 400 and come before the one at
            // 1600..2200, whose mid depth is 1900. The tie is broken by the larger OD first, 295
            // before 245, and the Comparison delegate and Array.Sort agree.
            lList.Sort(control.Comparison);
            Array.Sort(lArray);

            Assert.Equal(new[] { lWide, lNarrow, lDeep }, lList);
            Assert.Equal(new[] { lWide, lNarrow, lDeep }, lArray);
        }

        [Fact]
        public void JoinOpenHolesWithOneAndThree()
        {
            control.BeginUpdate();
            control.Add(SectionType.OpenHole, 216, 200, 800, 1600);
            control.EndUpdate();
            // One open hole on its own yields no join.
            Assert.Empty(Field<System.Collections.IList>(control, "assistedElements"));

            // The holes are added out of depth order, yet the joins come back sorted by depth.
            // Each join sits at the bottom of one open hole and takes that hole's OD; for example,
            // the 800..1600 hole with OD 216 gives a join at 1600 with OD 216.
            control.Add(SectionType.OpenHole, 120, 100, 2200, 3000);
            control.Add(SectionType.OpenHole, 152, 140, 1600, 2200);

            Pipe[] lJoins = Field<System.Collections.IList>(control, "assistedElements").Cast<Pipe>().ToArray();
            Assert.Equal(new[] { 1600f, 2200f, 3000f }, lJoins.Select(aJoin => aJoin.Top));
            Assert.Equal(new[] { 216f, 152f, 120f }, lJoins.Select(aJoin => aJoin.OD));
        }

        [Fact]
        public void DescEnumConverterBothWays()
        {
            TypeConverter lConverter = new DescEnumConverter(typeof(SectionType));

            // Names convert both ways, and an unknown name such as "Hole" throws an
            // ArgumentException or a subclass of it.
            Assert.Equal(SectionType.OpenHole, lConverter.ConvertFromString("OpenHole"));
            Assert.Equal("Cement", lConverter.ConvertToString(SectionType.Cement));
            Assert.Equal("move", DescEnumConverter.GetDescription(typeof(TransfotmationTool), TransfotmationTool.move));
            Assert.ThrowsAny<ArgumentException>(() => lConverter.ConvertFromString("Hole"));
        }

        [Fact]
        public void SettingsSavedAndReadBack()
        {
            WellConstructionControl.Settings lSettings = new WellConstructionControl.Settings();
            lSettings.BackgroundColor = new Color(1, 2, 3, 4);
            lSettings.GridSettings.DiameterAxisCaption = "OD";
            lSettings.LithologySettings.Transparency = 40;
            lSettings.CementSettings.DisplayAngle = 90;
            WC3d.Properties.Settings.Default.WCSetting = lSettings;

            // Reload makes Default read back from storage, so the result is a new instance
            // carrying the nested values.
            WC3d.Properties.Settings.Default.Save();
            WC3d.Properties.Settings.Default.Reload();

            WellConstructionControl.Settings lRead = WC3d.Properties.Settings.Default.WCSetting;
            Assert.NotSame(lSettings, lRead);
            Assert.Equal(new Color(1, 2, 3, 4), lRead.BackgroundColor);
            Assert.Equal("OD", lRead.GridSettings.DiameterAxisCaption);
            Assert.Equal(40, lRead.LithologySettings.Transparency);
            Assert.Equal(90f, lRead.CementSettings.DisplayAngle);
        }

        [Fact]
        public void SaveAsWithUnknownExtension()
        {
            string lFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gif");
            string lMessage = null;
            // The hook captures the message box text and closes the box so that SaveAs can return;
            // the file must not be written.
            OnDialog("MessageBoxForm", aBox =>
            {
                lMessage = Field<string>(aBox, "msgbox_text");
                aBox.Close();
            });

            SaveAs(lFile);

            Assert.Equal("Wrong file extension 'gif'!", lMessage);
            Assert.False(File.Exists(lFile));
        }
    }
}
