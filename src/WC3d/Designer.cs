/*
 * Lets the user edit the control's format settings in a modal dialog that holds a property grid
 * with OK and Cancel buttons. Execute edits a copy made with AssignTo, so cancelling leaves the
 * control untouched. On OK the copy is assigned back, stored as the user setting, saved, and the
 * control is refreshed.
 */
using System.Windows.Forms;

namespace WC3d
{
    /// <summary>
    /// Form of format settings of the WellConstructionControl
    /// </summary>
    public class Designer : Form
    {
        /// <summary>
        /// The constructor is private, so the dialog can only be created through Execute.
        /// </summary>
        private Designer(WellConstructionControl.Settings aSettings)
        {
            PropertyGrid lGrid = new PropertyGrid();
            lGrid.Dock = DockStyle.Fill;
            lGrid.SelectedObject = aSettings;

            Button lOk = new Button();
            lOk.Text = "OK";
            lOk.DialogResult = DialogResult.OK;
            Button lCancel = new Button();
            lCancel.Text = "Cancel";
            lCancel.DialogResult = DialogResult.Cancel;

            FlowLayoutPanel lButtons = new FlowLayoutPanel();
            lButtons.Dock = DockStyle.Bottom;
            lButtons.FlowDirection = FlowDirection.RightToLeft;
            lButtons.AutoSize = true;
            // With right-to-left flow, Cancel, added first, sits at the far right and OK sits to
            // its left.
            lButtons.Controls.Add(lCancel);
            lButtons.Controls.Add(lOk);

            // Docking lays out the last-added control first, so the panel takes the bottom strip
            // and the filled grid takes the rest.
            this.Controls.Add(lGrid);
            this.Controls.Add(lButtons);
            this.AcceptButton = lOk;
            this.CancelButton = lCancel;
            this.Text = "Settings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(400, 500);
        }

        public static void Execute(WellConstructionControl aControl)
        {
            WellConstructionControl.Settings lSettings = new WellConstructionControl.Settings();
            aControl._Settings.AssignTo(lSettings);
            using (Designer lDesigner = new Designer(lSettings))
            {
                if (lDesigner.ShowDialog(aControl) != DialogResult.OK)
                    return;
            }
            lSettings.AssignTo(aControl._Settings);
            WC3d.Properties.Settings.Default.WCSetting = aControl._Settings;
            WC3d.Properties.Settings.Default.Save();
            aControl.Refresh();
        }
    }
}
