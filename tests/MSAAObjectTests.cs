/*
 * Drives MSAAObject over a shown form holding a button and a text box. It reads the window's name
 * and role, then navigates to the first child and its next sibling, reading them through the
 * string indexer. Last, it sets accValue and checks that the text box receives it and that
 * accValue100 shortens a long value.
 */
using System.Windows.Forms;
using Stubs;
using Xunit;
using MSAAObject = nmsMSAA.MSAA_Relis.MSAAObject;

namespace MSAA_Relis.Tests
{
    public class MSAAObjectTests
    {
        [Fact]
        public void MSAAObject_ReadsNavigatesAndSetsAShownForm()
        {
            using (Form form = new Form { Text = "Sample" })
            {
                TextBox box = new TextBox();
                form.Controls.Add(new Button { Text = "OK" });
                form.Controls.Add(box);
                form.Show();
                Application.DoEvents();

                MSAAObject obj = new MSAAObject(new ControlAccessible(form));
                Assert.Equal("Sample", obj.accName);
                Assert.Equal((int)AccessibleRole.Window, obj.accRole);

                obj.Navigate(7);
                Assert.Equal("OK", obj["accName"]);
                // The indexer returns strings, so the role is compared as the text of its number.
                Assert.Equal(((int)AccessibleRole.PushButton).ToString(), obj["accRole"]);
                obj.Navigate(5);
                Assert.Equal(((int)AccessibleRole.Text).ToString(), obj["accRole"]);

                obj.accValue = "typed";
                Assert.Equal("typed", box.Text);
                // 95 'a' plus 10 'b' makes 105 characters, so the expected value is 95 'a', 5 'b'
                // and a trailing '*'.
                string longValue = new string('a', 95) + new string('b', 10);
                obj.accValue = longValue;
                Assert.Equal(longValue.Substring(0, 100) + "*", obj.accValue100);
            }
        }
    }
}
