/*
 * Sets up the shared fixture for the control tests. Each test gets a WellConstructionControl
 * docked in a shown 800×600 form. Afterwards every open form is disposed, and the user settings
 * copied at the start are written back and saved. Tests drive the control as a user would: through
 * its context menu, through its protected mouse handlers called by reflection, and through modal
 * dialogs answered by a polling timer. They read private state with a field lookup that walks base
 * classes. The assembly attribute turns off parallel runs, since every test shares the persisted
 * settings and Application.OpenForms.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using WC3d;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WC3d.Tests
{
    /// <summary>
    /// A control on a shown form, as a program places it; the saved user settings are put back afterwards.
    /// </summary>
    public abstract class ControlTest : IDisposable
    {
        /// <summary>
        /// A copy rather than the live object, so changes a test makes to the current settings
        /// object do not alter what Dispose restores.
        /// </summary>
        private readonly WellConstructionControl.Settings savedSettings;
        protected readonly Form form;
        protected readonly WellConstructionControl control;

        protected ControlTest()
        {
            savedSettings = Copy(WC3d.Properties.Settings.Default.WCSetting);
            form = NewForm(out control);
        }

        public void Dispose()
        {
            // ToArray takes a snapshot first, because disposing a form removes it from
            // Application.OpenForms and the live collection would change while being walked. This
            // also disposes extra forms made by NewForm inside a test.
            foreach (Form lForm in Application.OpenForms.Cast<Form>().ToArray())
                lForm.Dispose();
            // Written back and saved to disk, because several tests persist settings through menu
            // items or by calling Save themselves.
            WC3d.Properties.Settings.Default.WCSetting = savedSettings;
            WC3d.Properties.Settings.Default.Save();
        }

        protected static WellConstructionControl.Settings Copy(WellConstructionControl.Settings aSettings)
        {
            // When no settings were saved yet the copy is null, and Dispose then puts null back.
            if (aSettings == null)
                return null;
            WellConstructionControl.Settings lCopy = new WellConstructionControl.Settings();
            aSettings.AssignTo(lCopy);
            return lCopy;
        }

        protected static Form NewForm(out WellConstructionControl aControl)
        {
            Form lForm = new Form();
            // The client area is 800×600. With Dock Fill the control takes all of it, which the
            // tests check as the device's viewport size.
            lForm.ClientSize = new System.Drawing.Size(800, 600);
            aControl = new WellConstructionControl();
            aControl.Dock = DockStyle.Fill;
            lForm.Controls.Add(aControl);
            // These units feed the captions the tests expect, such as "Depth (m)" and "Casing:
            // 245mm, 0-800m".
            aControl.Grid.DepthAxis.MeasureUnit = "m";
            aControl.Grid.DiameterAxis.MeasureUnit = "mm";
            // Show creates the window handle, and DoEvents runs the pending layout and paint
            // messages before the test continues.
            lForm.Show();
            Application.DoEvents();
            return lForm;
        }

        /// <summary>Casing, cement, two open holes and a named pipe, added as the example does.</summary>
        protected Pipe[] BuildWell()
        {
            control.BeginUpdate();
            // Depths are in metres and diameters in millimetres. The deepest section ends at 2200
            // and the pipe at 2100. JobTests rely on this order by index.
            Pipe[] lPipes = {
                control.Add(SectionType.Casing, 245, 225, 0, 800),
                control.Add(SectionType.Cement, 295, 245, 0, 800),
                control.Add(SectionType.OpenHole, 216, 200, 800, 1600),
                control.Add(SectionType.OpenHole, 152, 140, 1600, 2200),
                control.Add(SectionType.Pipe, 89, 76, 0, 2100)
            };
            lPipes[4].Name = "Tubing";
            control.EndUpdate();
            return lPipes;
        }

        protected static T Field<T>(object aObject, string aName)
        {
            // Walks up from the runtime type, because GetField with NonPublic does not return
            // private fields declared on a base class.
            for (Type lType = aObject.GetType(); lType != null; lType = lType.BaseType)
            {
                FieldInfo lField = lType.GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (lField != null)
                    return (T)lField.GetValue(aObject);
            }
            // Thrown only when no class in the chain declares the name.
            throw new MissingFieldException(aName);
        }

        protected BasicEffect Effect
        {
            // Fetched on every read, so a test always sees the effect object the control holds at
            // that moment.
            get { return Field<BasicEffect>(control, "basicEffect"); }
        }

        protected ToolStripMenuItem MenuItem(string aText, WellConstructionControl aControl = null)
        {
            ContextMenuStrip lMenu = (aControl ?? control).ContextMenuStrip;
            // The drag tools sit in the Transformation submenu, so the top level and that submenu
            // are searched together. Single throws when the text matches no item or more than one.
            ToolStripMenuItem lTransformation = (ToolStripMenuItem)lMenu.Items["miTransformation"];
            return lMenu.Items.Cast<ToolStripItem>().Concat(lTransformation.DropDownItems.Cast<ToolStripItem>())
                .OfType<ToolStripMenuItem>().Single(aItem => aItem.Text == aText);
        }

        protected void Drag(TransfotmationTool aTool, int aDistance)
        {
            // "Moving" is checked only for move. Any other tool, zoom included, checks "Rotation".
            MenuItem(aTool == TransfotmationTool.move ? "Moving" : "Rotation").Checked = true;
            // Presses at the centre of the 800×600 area, then moves with the left button held,
            // aDistance pixels on both axes. No mouse-up is sent.
            Mouse("OnMouseDown", MouseButtons.Left, 400, 300, 0);
            Mouse("OnMouseMove", MouseButtons.Left, 400 + aDistance, 300 + aDistance, 0);
        }

        protected void Mouse(string aHandler, MouseButtons aButton, int aX, int aY, int aDelta)
        {
            // Calls the protected handler directly rather than sending window messages. Click
            // count is 1, and aDelta is the wheel amount.
            typeof(WellConstructionControl).GetMethod(aHandler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(aButton, 1, aX, aY, aDelta) });
        }

        /// <summary>Saves the view through the Save as dialog, typing the file name given.</summary>
        protected void SaveAs(string aFile)
        {
            // The handler is armed before the click, because the click opens a modal dialog and
            // does not return until the dialog closes.
            OnDialog("Save As", aDialog =>
            {
                // The file-name box is taken to be the empty combo box whose type is exactly
                // ComboBox. The GetType test leaves out derived combo boxes.
                aDialog.Controls.OfType<ComboBox>().Single(aBox => aBox.GetType() == typeof(ComboBox) && aBox.Text == "").Text = aFile;
                ((Button)Find(aDialog, "Save")).PerformClick();
            });
            MenuItem("Save as...").PerformClick();
        }

        /// <summary>Acts on the next modal dialog of that caption or kind, once it is shown.</summary>
        protected static void OnDialog(string aCaption, Action<Form> aAction)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // dialog's own message loop. It polls every 50 ms and is disposed on the first match,
            // so the action runs once.
            Timer lTimer = new Timer();
            lTimer.Interval = 50;
            lTimer.Tick += delegate
            {
                // A modal form matches by its caption or by its class name.
                Form lDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(aForm => aForm.Modal && (aForm.Text == aCaption || aForm.GetType().Name == aCaption));
                if (lDialog == null)
                    return;
                lTimer.Dispose();
                aAction(lDialog);
            };
            lTimer.Start();
        }

        protected static Control Find(Control aParent, string aText)
        {
            foreach (Control lControl in aParent.Controls)
            {
                // Depth first: a control whose Text matches is returned before its children are
                // searched. The result is null when nothing matches.
                Control lFound = lControl.Text == aText ? lControl : Find(lControl, aText);
                if (lFound != null)
                    return lFound;
            }
            return null;
        }
    }
}
