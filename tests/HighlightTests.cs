/*
 * Checks that NewHighlight opens one visible, topmost form at the given bounds, with two
 * extended-style bits set, read through GetWindowLong at index -20. It then checks that a second
 * call reuses that form and only moves it.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MSAA_Relis.Tests
{
    public class HighlightTests
    {
        [Fact]
        public void NewHighlight_ShowsOneClickThroughTopMostForm_ThenMovesIt()
        {
            int before = Application.OpenForms.Count;

            nmsMSAA.MSAA_Relis.NewHighlight(40, 50, 200, 100);
            Assert.Equal(before + 1, Application.OpenForms.Count);
            // The newest open form is taken to be the highlight.
            Form highlight = Application.OpenForms.Cast<Form>().Last();
            Assert.True(highlight.Visible);
            Assert.True(highlight.TopMost);
            Assert.Equal(new Rectangle(40, 50, 200, 100), highlight.Bounds);
            uint exStyle = nmsMSAA.MSAA_Relis.GetWindowLong(highlight.Handle, -20);
            Assert.Equal(0x80000u, exStyle & 0x80000u);
            Assert.Equal(0x20u, exStyle & 0x20u);

            nmsMSAA.MSAA_Relis.NewHighlight(300, 310, 120, 80);
            // An unchanged count and the same instance show that the second call moves the
            // existing form rather than opening another.
            Assert.Equal(before + 1, Application.OpenForms.Count);
            Assert.Same(highlight, Application.OpenForms.Cast<Form>().Last());
            Assert.Equal(new Rectangle(300, 310, 120, 80), highlight.Bounds);
        }
    }
}
