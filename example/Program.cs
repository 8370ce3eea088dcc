/*
 * Builds a form with an OK button and a text box and, once the form is shown, reads it through
 * MSAA_Relis.MSAAObject over a ControlAccessible. It prints the window, moves the same object to
 * the first child and then to its next sibling with Navigate, and writes the text box value. It
 * then picks the element at the button's centre as a selector and looks it up again, and finally
 * draws a highlight over the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using nmsMSAA;
using Stubs;

namespace nmsMSAAExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "Sample", Width = 320, Height = 120 };
            Button ok = new Button { Text = "OK", Left = 20, Top = 20 };
            TextBox box = new TextBox { Left = 120, Top = 22, Width = 160 };
            form.Controls.Add(ok);
            form.Controls.Add(box);
            // Show_MSAA runs on Shown, not before Application.Run, because the controls need
            // handles and screen positions before their locations mean anything.
            form.Shown += (s, e) => Show_MSAA(form);
            Application.Run(form);
        }

        private static void Show_MSAA(Form form)
        {
            Application.DoEvents();
            MSAA_Relis.MSAAObject window = new MSAA_Relis.MSAAObject(new ControlAccessible(form));
            Console.WriteLine("Window: accName={0}, accRole={1}, accLocation={2}", window.accName, window.accRole, window.accLocation);

            window.Navigate(7);//первый дочерний элемент - кнопка OK
            // The button's rectangle is kept here because Navigate moves the same object on to the
            // text box, and the rectangle is still needed for the pick point and the highlight.
            Rectangle okRect = window.accLocation;
            Console.WriteLine("First child: accName={0}, accRole={1}", window.accName, window.accRole);
            window.Navigate(5);//следующий - текстовое поле
            Console.WriteLine("Next child: accName={0}, accRole={1}", window.accName, window.accRole);
            window.accValue = "Set through MSAA_Relis";

            try
            {
                string selector;
                int errorIndex;
                // Integer division gives the centre, so a 75x23 button at (100, 200) is picked at
                // (137, 211).
                MSAA_Relis.GetElementFromPoint(new Point(okRect.Left + okRect.Width / 2, okRect.Top + okRect.Height / 2), out selector);
                Console.WriteLine("Selector: " + selector);
                MSAA_Relis.MSAAObject found = MSAA_Relis.GetElementByXmlSelector(selector, out errorIndex);
                Console.WriteLine("Found: accName={0}, accLocation={1}, error index={2}", found?.accName, found?.accLocation, errorIndex);
            }
            catch (DllNotFoundException)
            {
                Console.WriteLine("Picking and finding elements need Windows' oleacc.dll.");
            }

            MSAA_Relis.NewHighlight(okRect.Left, okRect.Top, okRect.Width, okRect.Height);
        }
    }
}
