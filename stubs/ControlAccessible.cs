// Stand-in for the accessible objects that Windows' oleacc serves for windows and controls: Mono's
// WinForms AccessibleObject throws NotImplementedException from every IAccessible member. It answers
// from a WinForms Control's own properties; it has no simple children, so the child id is not read
// but by get_accChild. The members that MSAA_Relis never calls throw NotSupportedException.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Accessibility;

namespace Stubs
{
    public class ControlAccessible : IAccessible
    {
        private const int NavNext = 5;
        private const int NavPrevious = 6;
        private const int NavFirstChild = 7;
        private const int NavLastChild = 8;

        private readonly Control control;

        public ControlAccessible(Control control)
        {
            this.control = control;
        }

        private static ControlAccessible Of(Control c)
        {
            return c == null ? null : new ControlAccessible(c);
        }

        private static ControlAccessible At(Control.ControlCollection controls, int index)
        {
            return index >= 0 && index < controls.Count ? Of(controls[index]) : null;
        }

        public object accParent { get { return Of(control.Parent); } }

        public int accChildCount { get { return control.Controls.Count; } }

        public object accFocus { get { return Of(control.Controls.Cast<Control>().FirstOrDefault(c => c.Focused)); } }

        public object accSelection { get { return null; } }

        public object get_accChild(object varChild)
        {
            return At(control.Controls, (int)varChild - 1);
        }

        public string get_accName(object varChild)
        {
            return control.AccessibleName ?? control.Text;
        }

        /// <summary>
        /// This stub stores the name in the control, whereas Windows' accessible objects do not
        /// support setting accName.
        /// </summary>
        public void set_accName(object varChild, string name)
        {
            control.AccessibleName = name;
        }

        public string get_accValue(object varChild)
        {
            return control is TextBoxBase ? control.Text : null;
        }

        public void set_accValue(object varChild, string value)
        {
            if (control is TextBoxBase)
            {
                control.Text = value;
            }
        }

        public object get_accRole(object varChild)
        {
            if (control.AccessibleRole != AccessibleRole.Default) return (int)control.AccessibleRole;
            if (control is Form) return (int)AccessibleRole.Window;
            if (control is ButtonBase) return (int)AccessibleRole.PushButton;
            if (control is TextBoxBase) return (int)AccessibleRole.Text;
            return (int)AccessibleRole.Client;
        }

        public object get_accState(object varChild)
        {
            AccessibleStates state = AccessibleStates.None;
            if (!control.Visible) state |= AccessibleStates.Invisible;
            if (!control.Enabled) state |= AccessibleStates.Unavailable;
            if (control.Focused) state |= AccessibleStates.Focused;
            return (int)state;
        }

        public string get_accDescription(object varChild)
        {
            return control.AccessibleDescription;
        }

        public string get_accDefaultAction(object varChild)
        {
            return control.AccessibleDefaultActionDescription;
        }

        public string get_accKeyboardShortcut(object varChild)
        {
            return null;
        }

        public string get_accHelp(object varChild)
        {
            return null;
        }

        public void accLocation(out int pxLeft, out int pyTop, out int pcxWidth, out int pcyHeight, object varChild)
        {
            Rectangle screen = control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
            pxLeft = screen.Left;
            pyTop = screen.Top;
            pcxWidth = screen.Width;
            pcyHeight = screen.Height;
        }

        public object accNavigate(int navDir, object varStart)
        {
            Control.ControlCollection siblings = control.Parent?.Controls;
            switch (navDir)
            {
                case NavNext: return siblings == null ? null : At(siblings, siblings.IndexOf(control) + 1);
                case NavPrevious: return siblings == null ? null : At(siblings, siblings.IndexOf(control) - 1);
                case NavFirstChild: return At(control.Controls, 0);
                case NavLastChild: return At(control.Controls, control.Controls.Count - 1);
                default: return null;
            }
        }

        /// <summary>
        /// This stub throws, whereas Windows' accessible objects return the element at the screen
        /// point.
        /// </summary>
        public object accHitTest(int xLeft, int yTop) { throw new NotSupportedException(); }

        /// <summary>
        /// This stub throws, whereas Windows' accessible object for a button presses it.
        /// </summary>
        public void accDoDefaultAction(object varChild) { throw new NotSupportedException(); }

        public void accSelect(int flagsSelect, object varChild) { throw new NotSupportedException(); }

        public int get_accHelpTopic(out string pszHelpFile, object varChild) { throw new NotSupportedException(); }
    }
}
