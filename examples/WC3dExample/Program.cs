/*
 * Opens an 800 by 600 window filled by a WellConstructionControl, sets its depth and diameter axis
 * units to "m" and "mm", and loads a sample well (casing, cement, three open-hole intervals,
 * tubing and a water layer) before running the message loop.
 */
using System;
using System.Windows.Forms;
using WC3d;

namespace WC3dExample
{
    /// <summary>
    /// A form showing a well's construction with the WellConstructionControl.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Form lForm = new Form();
            lForm.Text = "WC3d Example";
            lForm.ClientSize = new System.Drawing.Size(800, 600);

            WellConstructionControl lControl = new WellConstructionControl();
            lControl.Dock = DockStyle.Fill;
            lForm.Controls.Add(lControl);
            lControl.Grid.DepthAxis.MeasureUnit = "m";
            lControl.Grid.DiameterAxis.MeasureUnit = "mm";

            // The additions sit between BeginUpdate and EndUpdate so they are made as one batch.
            lControl.BeginUpdate();
            lControl.Add(SectionType.Casing, 245, 225, 0, 800).Name = "Surface casing";
            // The cement's 295 and 245 match the open hole's first value and the casing's first
            // value over the same 0 to 800 interval.
            lControl.Add(SectionType.Cement, 295, 245, 0, 800);
            lControl.Add(SectionType.OpenHole, 295, 245, 0, 800);
            lControl.Add(SectionType.OpenHole, 216, 200, 800, 1600);
            lControl.Add(SectionType.OpenHole, 152, 140, 1600, 2200);
            lControl.Add(SectionType.Pipe, 89, 76, 0, 2100).Name = "Tubing";
            lControl.AddLithology(Lithology.GetWaterImage(), 1400, 1800, "Water");
            lControl.EndUpdate();

            Application.Run(lForm);
        }
    }
}
