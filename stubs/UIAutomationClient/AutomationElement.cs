// Stand-in for UI Automation's AutomationElement (UIAutomationClient.dll), which Mono does not have:
// without an assembly of that name MSAA_Relis.MSAAObject cannot even load. It holds only what
// MSAA_Relis calls, and sees only the open forms of this process.
using System.Diagnostics;
using System.Windows.Forms;

namespace System.Windows.Automation
{
    public sealed class AutomationElement
    {
        private readonly AutomationElementInformation current;

        private AutomationElement(int processId)
        {
            current = new AutomationElementInformation(processId);
        }

        public AutomationElementInformation Current { get { return current; } }

        /// <summary>The element of the open form of this process whose bounds hold the point.</summary>
        public static AutomationElement FromPoint(Point pt)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Bounds.Contains((int)pt.X, (int)pt.Y))
                {
                    return new AutomationElement(Process.GetCurrentProcess().Id);
                }
            }
            throw new InvalidOperationException("No element at " + pt + ".");
        }

        public struct AutomationElementInformation
        {
            internal AutomationElementInformation(int processId)
            {
                ProcessId = processId;
            }

            public int ProcessId { get; }
        }
    }
}
