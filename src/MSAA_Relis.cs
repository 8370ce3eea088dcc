/*
 * Turns an on-screen accessibility (MSAA) object into an XML selector, and finds the object again
 * from such a selector. GetElementFromPoint reads the IAccessible under a cursor point. It then
 * climbs accParent links to the top, storing six properties and a 1-based sibling index for each
 * level. The chain is written root-first under a Process element. GetElementByXmlSelector and
 * GetAllElementsByXmlSelector parse that XML into a DataTable and descend from a cached desktop
 * root, matching one row per level and backtracking through siblings and grandparent children when
 * a row fails. Because mouse_pt, MSAA_ObjectFrmCursor and frmCapture are static, InitCls must run
 * before a selector is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Accessibility;

using nmsSupportFunctions;
using System.Security.Permissions;

namespace nmsMSAA
{
    /// <summary>
    /// Every member is static, so all calls in the process share one cursor object, one overlay
    /// window and one cached root element.
    /// </summary>
    public static class MSAA_Relis ////Microsoft Active Accessibility -  Режим MSAA
    {
        /// <summary>
        /// Преобразует Массив со Строковых в Словарь.
        /// </summary>
        /// <param name="NeededProp"> Массив со Строковых (требуемые свойства) (const)</param>
        /// <param name="msaaObject"> Свойства выделенного объекта</param>
        /// <returns>Словарь со свойствами обекта по которому щелкнули мышкой</returns>
        private static Dictionary<string, string> GetDictPropFrmArr(string[] NeededProp, MSAAObject msaaObject)
        {
            // Keys come from NeededProp in the same order. A name that appears twice makes
            // Dictionary.Add throw. An unknown name does not throw; it gets a message string as
            // its value.
            Dictionary<string, string> GetSelectorProp = new Dictionary<string, string>();
            for (int i = 0; i < NeededProp.Length; i++)
            {
                switch (NeededProp[i])
                {
                    case "accName": GetSelectorProp.Add(NeededProp[i], msaaObject.accName); break;
                    case "accValue100": GetSelectorProp.Add(NeededProp[i], msaaObject.accValue100); break;
                    case "accRole": GetSelectorProp.Add(NeededProp[i], msaaObject.accRole.ToString()); break;
                    case "accState": GetSelectorProp.Add(NeededProp[i], msaaObject.accState.ToString()); break;
                    case "accSelection": GetSelectorProp.Add(NeededProp[i], msaaObject.accSelection.ToString()); break;
                    case "accDescription": GetSelectorProp.Add(NeededProp[i], msaaObject.accDescription); break;
                    case "accKeyboardShortcut": GetSelectorProp.Add(NeededProp[i], msaaObject.accKeyboardShortcut); break;
                    case "accDefaultAction": GetSelectorProp.Add(NeededProp[i], msaaObject.accDefaultAction); break;
                    case "accHelp": GetSelectorProp.Add(NeededProp[i], msaaObject.accHelp); break;
                    case "accChildCount": GetSelectorProp.Add(NeededProp[i], msaaObject.accChildCount.ToString()); break;
                    case "accChildId": GetSelectorProp.Add(NeededProp[i], msaaObject.accChildId.ToString()); break;
                    // accIndex has no MSAA source, so it starts empty; GetElementFromPoint fills
                    // it later with the position found by GetElInd.
                    case "accIndex": GetSelectorProp.Add(NeededProp[i], ""); break;
                    case "aeProcessId": GetSelectorProp.Add(NeededProp[i], msaaObject.aeProcessId.ToString()); break;
                    // The explanatory text is stored as the value, so a caller sees which
                    // requested name was not recognised instead of getting an exception.
                    default: GetSelectorProp.Add(NeededProp[i], NeededProp[i] + " Неподдерживаемое свойство. Попобуйте получить его из экземпляра объекта"); break;
                }
            }
            return GetSelectorProp;
        }

        /// <summary>
        /// mouse_pt is written only by InitCls and read by GetMSAAObjectFromPoint.
        /// MSAA_ObjectFrmCursor keeps the last picked object, and GetXmlSelector_FromDictArray
        /// reads its process name.
        /// </summary>
        private static Point mouse_pt;
        private static MSAAObject MSAA_ObjectFrmCursor = null;

        /// <summary>
        /// These are the standard accNavigate direction codes NAVDIR_NEXT, NAVDIR_PREVIOUS and
        /// NAVDIR_FIRSTCHILD, passed as NavDir to MSAAObject.Navigate.
        /// </summary>
        private const int Next = 5;
        private const int Previous = 6;
        private const int FirstChild = 7;
        /// <summary>
        /// The marker is compared literally, so a selector attribute whose value is exactly this
        /// string is treated the same as a missing attribute.
        /// </summary>
        private const string Lexem_NoFindField = "n_0_t";

        /// <summary>
        /// GWL_EXSTYLE selects the extended window style. Adding WS_EX_LAYERED and
        /// WS_EX_TRANSPARENT makes the overlay pass mouse input through to the window beneath it.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const uint WS_EX_TRANSPARENT = 0x00000020;
        private const uint WS_EX_LAYERED = 0x00080000;

        /// <summary>
        /// These Win32 calls read and rewrite the overlay's extended style in NewHighlight.
        /// </summary>
        [DllImport("user32.dll")]public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        //OLEACC.DLL
        [DllImport("oleacc.dll")] public static extern uint AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren, [Out] object[] rgvarChildren, out int pcObtained);
        [DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")] private static extern short GetAsyncKeyState(int vKey);

        #region Подсветка экрана
        /// <summary>
        /// The two arrays are parallel. Position j pairs a DataTable column and MSAAObject indexer
        /// key (NeededProp) with the XML attribute name (NeededProp_SN), so reordering one without
        /// the other mismatches attributes. For example, column accValue100 is written as attribute
        /// Text.
        /// </summary>
        private static string[] NeededProp = new string[] { "accName", "accValue100", "accHelp", "accChildId", "accRole", "accIndex" };
        private static string[] NeededProp_SN = new string[] { "Name", "Text", "HelpText", "Id", "ControlType", "Index" };
        public static DataTable GTable = null;
        /// <summary>
        /// Holds the property dictionary of the clicked element; it becomes entry 0 of the selector
        /// chain in GetElementFromPoint.
        /// </summary>
        private static Dictionary<string, string> DictPropFrmCursor = null;     //Словарь со свойствами объекта по которому щелкнули мышкой
        /// <summary>
        /// A single overlay form is reused across NewHighlight calls. GetElementFromPoint disposes
        /// it and resets it to null before sampling.
        /// </summary>
        private static Form frmCapture = null;
        /// <summary>
        /// Paints a 7-pixel red frame around the overlay's client area; the pen is created and
        /// disposed on every paint.
        /// </summary>
        private static void PaintF2(System.Object sender, System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Pen myPen = new System.Drawing.Pen(System.Drawing.Brushes.Red, 7);
            e.Graphics.DrawRectangle(myPen, ((Form)sender).ClientRectangle);
            myPen.Dispose();
        }

        /// <summary>
        /// Places the overlay over a screen rectangle given as left, top, width, height. The form
        /// is created and styled on the first call only; later calls just move and resize it.
        /// </summary>
        public static void NewHighlight(int lft, int tp, int wdth, int hght)
        {
            // The first call builds the form. Reading frmCapture.Handle below forces the native
            // window to exist before its style is changed.
            if (frmCapture == null)
            {
                frmCapture = new Form();
                frmCapture.FormBorderStyle = FormBorderStyle.None;
                frmCapture.Opacity = 0.2;
                frmCapture.Visible = true;
                frmCapture.BackColor = SystemColors.ActiveCaption;
                frmCapture.Paint += new PaintEventHandler(PaintF2);

                frmCapture.Left = lft;
                frmCapture.Top = tp;
                frmCapture.Width = wdth;
                frmCapture.Height = hght;
                frmCapture.TopMost = true;
                // The existing extended style is ORed with the two flags so the styles Windows
                // Forms already set are kept.
                uint extendedStyle = GetWindowLong(frmCapture.Handle, GWL_EXSTYLE);
                SetWindowLong(frmCapture.Handle, GWL_EXSTYLE, extendedStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT);
                frmCapture.Show();
            }
            else
            {
                // The form already exists, so only its position, size and topmost flag are
                // refreshed before it is shown again.
                frmCapture.Left = lft;
                frmCapture.Top = tp;
                frmCapture.Width = wdth;
                frmCapture.Height = hght;
                frmCapture.TopMost = true;
                frmCapture.Show();
            }
            // Pumps pending window messages so the overlay is painted even when the caller runs no
            // message loop of its own; the short sleep gives the paint time to appear.
            Application.DoEvents();
            Thread.Sleep(10); //не убирать
        }
        #endregion

        #region Первичные данные объекта
        /// <summary>
        /// Depends on mouse_pt, so it only gives a meaningful object after InitCls has stored the
        /// point.
        /// </summary>
        private static MSAAObject GetMSAAObjectFromPoint()
        {
            return new MSAAObject(mouse_pt);
        }

        private static Dictionary<string, string> GetDictPropFrmMSAAObject(MSAAObject nObj)
        {
            return GetDictPropFrmArr(NeededProp, nObj);
        }

        /// <summary>
        /// Accepts any object exposing X and Y through dynamic binding, such as a
        /// System.Drawing.Point or a PowerShell-supplied value. An object without these members
        /// makes the binder throw.
        /// </summary>
        private static void InitCls(object MSpoint) //инициалищация внутренних переменых класса MSAA_Relis
        {
            mouse_pt.X = (int)((dynamic)MSpoint).X;
            mouse_pt.Y = (int)((dynamic)MSpoint).Y;

            // Replaces the shared cursor object. Every later selector build and process-name
            // lookup reads this instance.
            MSAA_ObjectFrmCursor = GetMSAAObjectFromPoint();
        }
        #endregion


        #region XML
        /// <summary>
        /// Entry 0 of the array is the clicked element and the last entry is the top-most ancestor.
        /// Walking i from Length down to 0 therefore emits Process first, then UIElements from root
        /// to leaf. For three entries, i=3 adds Process, then entries 2, 1 and 0 follow.
        /// </summary>
        private static string GetXmlSelector_FromDictArray(Dictionary<string, string>[] inDictSelector)
        {
            XElement SelectorXml = new XElement("Selector");

            for (int i = inDictSelector.Length; i >= 0; i--)
            {
                if (i == inDictSelector.Length)
                {
                    XElement prc = new XElement("Process");
                    // The process name comes from the shared cursor object, not from the
                    // dictionaries, so InitCls must have run first.
                    prc.Add(new XAttribute("Name", MSAA_ObjectFrmCursor.aeNameByProcessId));
                    prc.Add(new XAttribute("Mode", "MSAA"));
                    SelectorXml.Add(prc);
                }
                else
                {
                    XElement xel = new XElement("UIElement");
                    for (int j = 0; j < inDictSelector[i].Count; j++)
                    {
                        // Values that are empty or exactly "0" are left out as attributes. This
                        // drops a zero accChildId and blank properties. GetSelectorTblFrmXML
                        // restores a missing accChildId as "0" and marks the other missing cells
                        // as not-compared.
                        if (inDictSelector[i][NeededProp[j]] != "" && inDictSelector[i][NeededProp[j]] != "0")
                        {
                            xel.Add(new XAttribute(NeededProp_SN[j], inDictSelector[i][NeededProp[j]]));
                        }
                    }
                    SelectorXml.Add(xel);
                }
            }

            return SelectorXml.ToString();
        }

        /// <summary>
        /// Writes the same string into every column of the given row.
        /// </summary>
        private static void dtInitRow(ref DataTable dtTable, int indRW, string nmRW)
        {
            for (int i = 0; i < dtTable.Columns.Count; i++)
            {
                dtTable.Rows[indRW][i] = nmRW;
            }
        }

        /// <summary>
        /// Преобразует XML-код Selector'а в таблицу (строка - узел, столбец - свойство)
        /// </summary>
        /// <param name="xml">XML-код Selector'а</param>
        /// <returns>Таблица селектора</returns>
        private static DataTable GetSelectorTblFrmXML(string xml)
        {
            // Columns use the NeededProp (acc*) names, while the XML uses NeededProp_SN names; the
            // two are linked by position through propNames.
            DataTable tblSelector = new DataTable();
            foreach (string prop in NeededProp)
            {
                tblSelector.Columns.Add(prop);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external entities or DTDs referenced by the
            // selector text.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            XmlElement rootNode = xmlDoc.DocumentElement;
            XmlNodeList nodes = rootNode.ChildNodes;
            int attrCount = 0;
            int rowIndex = 0;
            int colIndex = -1;
            List<string> propNames = NeededProp_SN.ToList();

            // Starting at 1 skips the first child of Selector, which GetXmlSelector_FromDictArray
            // always writes as the Process element. Each remaining child becomes one table row, so
            // row 0 describes the root-most UIElement.
            for (int i = 1; i < nodes.Count; i++)
            {
                tblSelector.Rows.Add();
                rowIndex = tblSelector.Rows.Count - 1;
                attrCount = nodes[i].Attributes.Count;
                // Every cell is filled first with Lexem_NoFindField so that an attribute absent
                // from the XML means "don't compare" in isElementEquPrm rather than "must be
                // empty".
                dtInitRow(ref tblSelector, rowIndex, Lexem_NoFindField);
                for (int j = 0; j < attrCount; j++)
                {
                    // IndexOf gives -1 for an attribute name missing from NeededProp_SN, and
                    // indexing column -1 then throws, so selectors may only carry the six known
                    // attribute names.
                    colIndex = propNames.IndexOf(nodes[i].Attributes[j].Name);
                    tblSelector.Rows[rowIndex][colIndex] = nodes[i].Attributes[j].Value;
                }
            }

            for (int r = 0; r < tblSelector.Rows.Count; r++)
            {
                for (int c = 0; c < tblSelector.Columns.Count; c++)
                {
                    // accChildId is forced to "0" when absent because FindAccessibleChild parses
                    // this column with int.Parse, and isElementEquPrm then requires an exact
                    // child-id match instead of skipping the column.
                    if (tblSelector.Columns[c].ColumnName == "accChildId" && (tblSelector.Rows[r][c].ToString() == "" || tblSelector.Rows[r][c].ToString() == Lexem_NoFindField))
                    {
                        tblSelector.Rows[r][c] = "0";
                    }
                }
            }
            return tblSelector;
        }
        #endregion
        /// <summary>
        /// Получение Элемента по координатам из точки
        /// </summary>
        /// <param name="CursorPoint"></param>
        /// <returns></returns>
        public static Rectangle GetRectElementFromPoint(object CursorPoint) //Метод для проверки работы алгоритма подстветки элемнта
        {
            // Calling this replaces the shared cursor object as a side effect, exactly as
            // GetElementFromPoint does.
            InitCls(CursorPoint);
            return MSAA_ObjectFrmCursor.accLocation;
        }


        /// <summary>
        /// Returns the 1-based position of Chld_el (addressed with chlId) among Prnt_el's children,
        /// or -1. IAccessible children are searched first, numbered among themselves. Simple child
        /// IDs are searched only if none matched, numbered separately. For children [objA, objB, 3,
        /// 4], a match on objB gives 2, and a match on ID 4 gives 2 as well.
        /// </summary>
        private static int GetElInd(IAccessible Prnt_el, IAccessible Chld_el, int chlId = 0)
        {
            int cBack;
            // The array is sized from accChildCount, and AccessibleChildren fills as many slots as
            // it returns, leaving the rest null.
            object[] Chlds = new object[Prnt_el.accChildCount];
            MSAAObject nodeObject = new MSAAObject(Chld_el, chlId);
            MSAAObject prnt_o = new MSAAObject(Prnt_el, 0);

            List<MSAAObject> findChlds_IAccessible = new List<MSAAObject>();
            List<int> findChlds_Id = new List<int>();
            // AccessibleChildren returns each child either as an IAccessible object or as a boxed
            // integer child ID for a simple element.
            AccessibleChildren(Prnt_el, 0, Prnt_el.accChildCount, Chlds, out cBack);  //получение всех дочерних элементов

            //используется чтобы отсеять null со списка дочерних элементов
            var notNullChilds = from x in Chlds where x != null select x;

            foreach (var chld in notNullChilds)
            {
                if (chld is IAccessible)
                {
                    findChlds_IAccessible.Add(new MSAAObject(chld as IAccessible, 0));
                }
                else
                {
                    // A simple child is identified only by its integer ID, parsed from the boxed
                    // value.
                    findChlds_Id.Add(int.Parse(chld.ToString()));
                }
            }
            int cmpPropCount = 0;
            int curChld = 0;

            int NodeIndex_IAccessibleChild = -1;
            foreach (MSAAObject chld_o in findChlds_IAccessible)
            {
                cmpPropCount = 0;

                for (int i = 0; i < NeededProp.Length; i++)
                {
                    // The indexer compares accChildId too. IAccessible children are wrapped with
                    // ID 0, so a target addressed by a nonzero chlId can only match in the
                    // simple-ID pass. accIndex always yields "" on both sides and counts as equal.
                    if (chld_o[NeededProp[i]] == nodeObject[NeededProp[i]])
                    {
                        cmpPropCount++;
                    }
                }
                // Besides all six properties, the screen rectangle must match exactly. Two
                // siblings that fail location lookup both report Rectangle.Empty and compare equal
                // on position.
                if (cmpPropCount == NeededProp.Length && nodeObject.accLocation.Left == chld_o.accLocation.Left && nodeObject.accLocation.Top == chld_o.accLocation.Top && nodeObject.accLocation.Width == chld_o.accLocation.Width && nodeObject.accLocation.Height == chld_o.accLocation.Height)
                {
                    // The loop does not stop at a match, so when several siblings are identical
                    // the last one's position is returned.
                    NodeIndex_IAccessibleChild = curChld + 1;
                }
                curChld++;
            }


            if (NodeIndex_IAccessibleChild > -1)
            {
                return NodeIndex_IAccessibleChild;
            }
            else
            {
                curChld = 0;
                foreach (int chldId in findChlds_Id)
                {

                    // The parent wrapper is reused, and switching its child ID makes every
                    // property read below address that simple child.
                    prnt_o.accChildId = chldId;
                    cmpPropCount = 0;
                    for (int i = 0; i < NeededProp.Length; i++)
                    {
                        if (prnt_o[NeededProp[i]] == nodeObject[NeededProp[i]])
                        {
                            cmpPropCount++;
                        }
                    }
                    if (cmpPropCount == NeededProp.Length && prnt_o.accLocation.Left == nodeObject.accLocation.Left && prnt_o.accLocation.Top == nodeObject.accLocation.Top && prnt_o.accLocation.Width == nodeObject.accLocation.Width && prnt_o.accLocation.Height == nodeObject.accLocation.Height)
                    {
                        NodeIndex_IAccessibleChild = curChld + 1;
                    }
                    curChld++;
                }
                // Still -1 when no IAccessible child and no simple child matched.
                return NodeIndex_IAccessibleChild;
            }
        }

        /// <summary>
        /// Получение Объекта по координатам пикселя
        /// </summary>
        /// <param name="CursorPoint">Координаты курсора в виде Точки (для использкования с .Net Redmin PowerShell)</param>
        /// <param name="OutSelector">Селектор Объекта MSAA</param>
        /// <returns></returns>
        public static MSAAObject GetElementFromPoint(object CursorPoint, out string OutSelector)
        {
            // The overlay is disposed before the point is sampled, so the next NewHighlight call
            // creates a fresh form.
            if (frmCapture != null)
            {
                frmCapture.Dispose();
                frmCapture = null;
            }
            InitCls(CursorPoint);
            MSAAObject NextEl_OFP = null;
            MSAAObject PrntEl = null;
            // The chain starts with one entry, the clicked element, and grows by one per ancestor
            // in the loop below.
            Dictionary<string, string>[] XML_Selector = new Dictionary<string, string>[1];

            DictPropFrmCursor = GetDictPropFrmMSAAObject(MSAA_ObjectFrmCursor);
            XML_Selector[0] = DictPropFrmCursor;

            NextEl_OFP = MSAA_ObjectFrmCursor;
            // A nonzero ID means the clicked item is a simple child of MSAA_ObjectFrmCursor rather
            // than an object of its own, which the first loop pass handles separately.
            int prntChildId = MSAA_ObjectFrmCursor.accChildId;
            int j = 0;
            while (true)
            {
                // The walk ends at the first object whose parent is missing or is not an
                // IAccessible.
                IAccessible Prnt_el = NextEl_OFP.accParent as IAccessible;

                int NodeIndex_IAccessibleChild = -1;

                if (Prnt_el != null)
                {
                    // Child ID 0 is passed, so this looks for the current object itself among its
                    // parent's children.
                    NodeIndex_IAccessibleChild = GetElInd(Prnt_el, NextEl_OFP.MSAA_element, 0);
                    // The current object becomes the parent before the selector entry for that
                    // level is read.
                    NextEl_OFP = new MSAAObject(Prnt_el, 0);

                    // Runs only on the first pass for a simple-child pick. Starting at the
                    // parent's first child, each child is asked for the position of its own simple
                    // child with ID prntChildId. NextEl_OFP is left on the child where the search
                    // stopped, and the next selector entry is read from it.
                    if (prntChildId != 0)
                    {
                        int PrntChldCount = NextEl_OFP.accChildCount;

                        // Navigate replaces the wrapped element with the first child when
                        // accNavigate returns an object; if it returns an integer ID, the element
                        // stays unchanged.
                        NextEl_OFP.Navigate(FirstChild);
                        PrntEl = new MSAAObject(NextEl_OFP.MSAA_element, 0);

                        NodeIndex_IAccessibleChild = GetElInd(PrntEl.MSAA_element, NextEl_OFP.MSAA_element, prntChildId);

                        if (NodeIndex_IAccessibleChild < 0)
                        {
                            // Steps through at most PrntChldCount following siblings, stopping at
                            // the first one where the simple child is found.
                            for (int i = 0; i < PrntChldCount; i++)
                            {
                                NextEl_OFP.Navigate(Next);
                                PrntEl = new MSAAObject(NextEl_OFP.MSAA_element, 0);
                                NodeIndex_IAccessibleChild = GetElInd(PrntEl.MSAA_element, NextEl_OFP.MSAA_element, prntChildId);
                                if (NodeIndex_IAccessibleChild > -1)
                                {
                                    break;
                                }
                            }
                        }
                        // Cleared so later passes climb normally through accParent.
                        prntChildId = 0;
                    }
                    if (NodeIndex_IAccessibleChild > -1)
                    {
                        // The position is stored on entry j, the child just located, before the
                        // parent's entry is appended at j+1.
                        XML_Selector[j]["accIndex"] = NodeIndex_IAccessibleChild.ToString();
                    }
                    // The array is resized one slot at a time, so for n ancestors the chain holds
                    // n+1 dictionaries.
                    Array.Resize(ref XML_Selector, j + 2);
                    XML_Selector[j + 1] = GetDictPropFrmMSAAObject(NextEl_OFP);
                }
                else
                {
                    // No parent means the top of the accessible tree; the last entry added is the
                    // root-most object.
                    break;
                }
                j++;
            }
            // The index is cleared on the three topmost entries, or on all of a shorter chain, so
            // those selector nodes carry no Index attribute.
            XML_Selector[XML_Selector.Length - 1]["accIndex"] = "";
            if (XML_Selector.Length > 1) XML_Selector[XML_Selector.Length - 2]["accIndex"] = "";
            if (XML_Selector.Length > 2) XML_Selector[XML_Selector.Length - 3]["accIndex"] = "";

            OutSelector = GetXmlSelector_FromDictArray(XML_Selector);
            // XElement.ToString indents across several lines; removing line breaks returns the
            // selector as one line.
            OutSelector = OutSelector.Replace("\r", "").Replace("\n", "");
            // The returned object is the one under the cursor, with the child ID
            // AccessibleObjectFromPoint reported.
            return MSAA_ObjectFrmCursor;
        }


        /// <summary>
        /// Класс MSAAObject опирует родной COM-объект IAccessible и 
        /// реализует доступ к его свойствам. С переопределенными элементами указателя []  и оператора "сравнения"
        /// </summary>
        public class MSAAObject
        {
            /// <summary>
            /// The pair MSAA_element plus chlId addresses either the object itself (chlId 0) or one
            /// of its simple children (chlId above 0). Every property getter passes chlId to the
            /// COM call.
            /// </summary>
            internal IAccessible MSAA_element = null;
            /// <summary>
            /// Only the Point constructor sets this. Objects built from an IAccessible have no
            /// AutomationElement, so aeProcessId gives -1 and aeNameByProcessId gives "".
            /// </summary>
            internal AutomationElement MSAA_elementAE = null;
            private int chlId = 0;

            /// <summary>
            /// Cached once per process by Get_RootElement and shared by all instances.
            /// </summary>
            private static IAccessible Root_Element;


            /// <summary>
            /// Set true by both constructors and by Navigate; set false when Navigate finds no
            /// target or when the search code marks a parent as exhausted.
            /// </summary>
            internal bool isNotNull { get; set; }

            [DllImport("oleacc.dll")] public static extern int AccessibleObjectFromPoint(Point pt, out IAccessible ppvObject, out object variant);
            [DllImport("oleacc.dll")] public static extern uint WindowFromAccessibleObject(IAccessible pacc, ref IntPtr phwnd);  //получение дескриптора IAccesible объекта путем представления его как объкта окна

            /// <summary>
            /// The return code of WindowFromAccessibleObject is ignored; the handle stays
            /// IntPtr.Zero unless the call writes one, and an exception also gives IntPtr.Zero.
            /// </summary>
            private IntPtr Get_WindowHandle()
            {
                IntPtr windowPtr = IntPtr.Zero;
                try
                {
                    WindowFromAccessibleObject(MSAA_element, ref windowPtr);
                    return windowPtr;
                }
                catch
                {
                    return IntPtr.Zero;
                }
            }

            /// <summary>
            /// MSAA and UI Automation lookups at the same point fill the two element fields. A UI
            /// Automation failure is swallowed, leaving MSAA_elementAE null.
            /// </summary>
            public MSAAObject(Point pt)
            {
                MSAA_element = GetAccessibleObject(pt, out chlId);
                try
                {
                    MSAA_elementAE = AutomationElement.FromPoint(new System.Windows.Point { X = pt.X, Y = pt.Y });
                }
                catch { }
                // isNotNull is set true whatever the two lookups returned.
                isNotNull = true;
            }

            /// <summary>
            /// A null element throws instead of building an empty wrapper. Callers that pass `x as
            /// IAccessible` therefore throw when x is not an IAccessible.
            /// </summary>
            public MSAAObject(IAccessible MSAAElement, int chld_object = 0)
            {
                if (MSAAElement != null)
                {
                    MSAA_element = MSAAElement;
                    chlId = chld_object;
                    isNotNull = true;
                }
                else
                {
                    isNotNull = false;
                    throw new Exception("A parameter with a null value cannot be passed to the constructor.");
                }
            }

            /// <summary>
            /// The variant output holds a child ID when the point lies on a simple element and is
            /// null otherwise; null maps to 0, meaning the object itself.
            /// </summary>
            private static IAccessible GetAccessibleObject(Point pt, out int ChildID)//возвращает IAccesible объект
            {
                object vart = null;
                IAccessible MSAA_el;
                // The HRESULT is not checked; a failed call leaves MSAA_el at its default null.
                AccessibleObjectFromPoint(pt, out MSAA_el, out vart);
                if (vart != null)
                {
                    ChildID = (int)vart;
                }
                else
                {
                    ChildID = 0;
                }
                return MSAA_el;
            }

            /// <summary>
            /// Returns -1 when there is no AutomationElement or when reading its ProcessId throws.
            /// </summary>
            private int Get_aeProcessId()
            {
                try
                {
                    return MSAA_elementAE?.Current.ProcessId ?? -1;
                }
                catch
                {
                    return -1;
                }
            }

            private string Get_aeNameByProcessId()
            {
                try
                {
                    // With no AutomationElement the ID is -1, GetProcessById throws, and the catch
                    // returns "".
                    var process = Process.GetProcessById(MSAA_elementAE?.Current.ProcessId ?? -1);

                    if (process != null)
                    {
                        return process.ProcessName;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Every MSAA string getter returns "" instead of null, both for empty values and for
            /// COM errors, so selector comparisons never see null.
            /// </summary>
            private string Get_accName()
            {
                string propVal = "";

                try
                {
                    propVal = MSAA_element.get_accName(chlId);

                    if (!string.IsNullOrEmpty(propVal))
                    {
                        // Embedded NUL characters become '*', and an em dash is rewritten as an en
                        // dash. Names carrying either dash therefore read the same through this
                        // getter, both when a selector is built and when it is matched.
                        return propVal.Replace("\0", "*").Replace('—', '–');
                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Errors from the target are swallowed, so a failed assignment gives no signal.
            /// </summary>
            private void Set_accName(string valS)
            {
                try
                {
                    MSAA_element.set_accName(chlId, valS);
                }
                catch
                {
                }
            }

            /// <summary>
            /// This shortened form is the one stored in selectors and compared by isElementEquPrm;
            /// accValue gives the full text.
            /// </summary>
            private string Get_accValue100()
            {
                string propVal = "";

                try
                {
                    propVal = MSAA_element.get_accValue(chlId);

                    if (!string.IsNullOrEmpty(propVal))
                    {
                        // Values of 100 or more characters are cut to 100 and marked with a
                        // trailing '*', which ClassWildcard reads as a wildcard when matching, so
                        // a 250-character value keeps 101 characters.
                        if(propVal.Length < 100) return propVal.Replace("\0", "*");
                        return propVal.Substring(0,100).Replace("\0", "*") + "*";
                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Returns the whole value, with NULs turned into '*' but without the 100-character
            /// cut.
            /// </summary>
            private string Get_accValue()
            {
                string propVal = "";

                try
                {
                    propVal = MSAA_element.get_accValue(chlId);

                    if (!string.IsNullOrEmpty(propVal))
                    {
                        return propVal.Replace("\0", "*");
                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }

            private void Set_accValue(string valS)
            {
                try
                {
                    MSAA_element.set_accValue(chlId, valS);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Returns the raw role object, usually a number, or "" when missing. The indexer and
            /// GetDictPropFrmArr turn it into text with ToString or string.Format.
            /// </summary>
            private object Get_accRole()
            {
                object propVal = null;


                try
                {
                    propVal = MSAA_element.get_accRole(chlId);

                    if (propVal != null)
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }

            }

            /// <summary>
            /// Unlike the role getter, the state is converted to its string form here.
            /// </summary>
            private object Get_accState()
            {
                object propVal = null;


                try
                {
                    propVal = MSAA_element.get_accState(chlId);

                    if (propVal != null)
                    {
                        return propVal.ToString();
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// MSAA reports left, top, width and height in screen coordinates, which map directly
            /// onto the Rectangle constructor.
            /// </summary>
            private Rectangle Get_accLocation()
            {
                int pw = 0, ph = 0, w = 0, h = 0;
                try
                {
                    MSAA_element.accLocation(out pw, out ph, out w, out h, chlId);
                    return new Rectangle(pw, ph, w, h);
                }
                catch
                {
                    // Rectangle.Empty stands for any failure, so GetElInd cannot tell two failed
                    // lookups apart.
                    return Rectangle.Empty;
                }
            }

            /// <summary>
            /// accSelection is read for the container as a whole; chlId does not apply to it.
            /// </summary>
            private object Get_accSelection()
            {
                object propVal = null;

                try
                {
                    propVal = MSAA_element.accSelection;

                    if (propVal != null)
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Only an IAccessible focus result is returned; a simple child ID turns into null
            /// through the `as` cast.
            /// </summary>
            private IAccessible Get_accFocus()
            {
                object propVal = null;
                try
                {
                    propVal = MSAA_element.accFocus;

                    if (propVal != null)
                    {
                        return propVal as IAccessible;
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }

            private string Get_accDescription()
            {
                string propVal = null;

                try
                {
                    propVal = MSAA_element.get_accDescription(chlId);

                    if (!string.IsNullOrEmpty(propVal))
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            private string Get_accKeyboardShortcut()
            {
                string propVal = null;
                try
                {
                    propVal = MSAA_element.get_accKeyboardShortcut(chlId);

                    if (!string.IsNullOrEmpty(propVal))
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            private string Get_accDefaultAction()
            {
                string propVal = null;
                try
                {
                    propVal = MSAA_element.get_accDefaultAction(chlId);
                    if (!string.IsNullOrEmpty(propVal))
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            private string Get_accHelp()
            {
                string propVal = "";

                try
                {
                    propVal = MSAA_element.get_accHelp(chlId);
                    if (!string.IsNullOrEmpty(propVal))
                    {
                        return propVal;
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// Simple children cannot have children, so any nonzero chlId reports 0 without a COM
            /// call.
            /// </summary>
            private int Get_accChildCount()
            {
                try
                {
                    if (chlId > 0) return 0;
                    return MSAA_element.accChildCount;
                }
                catch
                {
                    return 0;
                }
            }

            /// <summary>
            /// The parent is read from the container object, so for a simple child (chlId above 0)
            /// this returns the container's parent, not the container.
            /// </summary>
            private object Get_Parent()
            {
                try
                {

                    return MSAA_element.accParent;
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Asks the container for its child with ID chlId; errors give null.
            /// </summary>
            private object Get_Child()
            {
                try
                {
                    return MSAA_element.get_accChild(chlId);

                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Takes the object at screen point (0,0) and follows accParent until an object reports
            /// no parent. That last object is cached as the root. If the first object has no
            /// parent, or a parent is not an IAccessible, null is returned and nothing is cached.
            /// </summary>
            private static IAccessible Get_RootElement()
            {
                if (Root_Element == null)
                {
                    IAccessible tempElement = null;
                    object temp_o = null;
                    object vart = null;

                    // The HRESULT and child variant are ignored; only the returned object is used
                    // as the starting point.
                    AccessibleObjectFromPoint(new Point(0, 0), out tempElement, out vart);

                    while (tempElement != null)
                    {
                        if (tempElement.accParent != null)
                        {
                            temp_o = tempElement.accParent;
                            tempElement = temp_o as IAccessible;
                        }
                        else
                        {
                            // temp_o holds the last parent reached, which here is the same object
                            // as tempElement.
                            Root_Element = temp_o as IAccessible;
                            return Root_Element;
                        }
                    }
                }
                else
                {
                    return Root_Element;
                }
                return null;
            }

            /// <summary>
            /// Resets chlId to Child_Id and calls accNavigate from there. An object result replaces
            /// MSAA_element and returns 0. An integer result is returned as-is, and both the
            /// element and chlId stay unchanged. No result clears MSAA_elementAE, sets isNotNull to
            /// false and returns 0.
            /// </summary>
            public int Navigate(int NavDir, int Child_Id = 0)
            {
                isNotNull = true;
                chlId = Child_Id;

                object vart = null;
                try
                {
                    // Exceptions are swallowed, so a failing call follows the same path as an
                    // empty result.
                    vart = MSAA_element.accNavigate(NavDir, chlId);
                }
                catch
                {
                }


                // A non-object result is a simple child ID; it is parsed from its text form and
                // returned without being stored.
                if (!(vart is IAccessible) && vart != null)
                {
                    return (int.Parse(vart.ToString()));
                }
                else
                {
                    if (vart != null)
                        MSAA_element = vart as IAccessible;
                    else
                    {
                        MSAA_elementAE = null;
                        isNotNull = false;
                        return 0;
                    }
                    return 0;
                }
            }
            #region Свойства
            /// <summary>
            /// None of the properties cache anything. Each read makes a fresh COM call with the
            /// current chlId, so changing accChildId instantly changes what every property returns.
            /// </summary>
            public string accName { get => (Get_accName()); set => Set_accName(value); }
            public string accValue100 { get => (Get_accValue100()); }
            public string accValue { get => (Get_accValue()); set => Set_accValue(value); }
            public object accRole { get => (Get_accRole()); }
            public object accState { get => (Get_accState()); }
            public Rectangle accLocation { get => (Get_accLocation()); }
            public object accSelection { get => (Get_accSelection()); }
            public string accDescription { get => (Get_accDescription()); }
            public string accKeyboardShortcut { get => (Get_accKeyboardShortcut()); }
            public string accDefaultAction { get => (Get_accDefaultAction()); }
            public string accHelp { get => (Get_accHelp()); }
            public int accChildCount { get => (Get_accChildCount()); }
            /// <summary>
            /// Writing accChildId retargets the wrapper to a simple child of the same container
            /// without creating a new object.
            /// </summary>
            public int accChildId { get => chlId; set => chlId = value; }
            public IntPtr WindowHndl { get => (Get_WindowHandle()); }
            public object accParent { get => (Get_Parent()); }
            public object accChild { get => (Get_Child()); }
            /// <summary>
            /// Static; it resolves the same cached root for every caller.
            /// </summary>
            public static IAccessible accRootElement { get => (Get_RootElement()); }
            public IAccessible accFocus { get => (Get_accFocus()); }
            public int aeProcessId { get => (Get_aeProcessId()); }
            public string aeNameByProcessId { get => (Get_aeNameByProcessId()); }
            #endregion
            /// <summary>
            /// Gives string forms of properties by their NeededProp names for comparisons. accIndex
            /// and any other unlisted key fall to the default case and return "".
            /// </summary>
            public string this[string index]
            {
                get
                {
                    switch (index)
                    {
                        case "accName": return accName;
                        case "accValue100": return accValue100;
                        case "accRole": return string.Format("{0}", accRole);
                        case "accState": return string.Format("{0}", accState);
                        case "accSelection": return string.Format("{0}", accSelection);
                        case "accDescription": return accDescription;
                        case "accKeyboardShortcut": return accKeyboardShortcut;
                        case "accDefaultAction": return accDefaultAction;
                        case "accHelp": return accHelp;
                        case "accChildCount": return accChildCount.ToString();
                        case "accChildId": return accChildId.ToString();

                        // Returning "" for accIndex makes that key compare equal in GetElInd;
                        // isElementEquPrm handles accIndex before reading it.
                        default: return "";
                    }
                }
            }
        }


        #region Сравнение объектов из Селектора и полученных программой
        /// <summary>
        /// Функция получения Дочерних объектов
        /// </summary>
        /// <param name="parent_element">Родительский Элемент</param>
        /// <param name="chldNumb">Порядковый номер дочернего элемента</param>
        /// <returns>Дочерний Элемент, если элемента нет вернет null</returns>
        private static IAccessible SelectIAccessibleChildByNumber(IAccessible parent_element, int chldNumb)
        {
            var childCountResult = 0;

            // chldNumb is a 0-based slot in AccessibleChildren order. Out-of-range slots, and
            // slots holding only a simple child ID, give null.
            if (chldNumb < parent_element.accChildCount)
            {
                object[] chldObjects = new object[parent_element.accChildCount];
                AccessibleChildren(parent_element, 0, parent_element.accChildCount, chldObjects, out childCountResult);

                return chldObjects[chldNumb] as IAccessible;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when all six selector columns pass for row rw_Tbl. A marker cell
        /// always passes, and accIndex passes when accIND is blank or equal to the cell. Other
        /// columns pass when ClassWildcard.IsMatch accepts the object's value against the cell.
        /// accChildId is never a marker after table normalization, so it is always compared.
        /// </summary>
        private static bool isElementEquPrm(MSAAObject msaaObj, DataTable tbl_Selector, int rw_Tbl, string accIND)
        {
            int propEqCounter = 0;
            string characteristic_of_the_object = "";//заданная строка характеристики
            string characteristics = "";//получаемая из объекта селектора строка
            for (int i = 0; i < NeededProp.Length; i++)
            {
                // Row cells are looked up by NeededProp name, matching the column names set in
                // GetSelectorTblFrmXML.
                characteristic_of_the_object = tbl_Selector.Rows[rw_Tbl][NeededProp[i]].ToString();
                characteristics = msaaObj[NeededProp[i]];
                
                // A marker cell means the XML had no such attribute, so the property counts as
                // equal without being read from the object.
                if (characteristic_of_the_object == Lexem_NoFindField)
                {
                    propEqCounter++;
                }
                else if (NeededProp[i] == "accIndex")
                {
                    // An empty accIND means the caller is checking a parent against its own row,
                    // where sibling position is not known, so the index is not checked.
                    if (!string.IsNullOrWhiteSpace(accIND))
                    {
                        if (characteristic_of_the_object == accIND) propEqCounter++;
                    }
                    else
                    {
                        propEqCounter++;
                    }
                }
                else if (ClassWildcard.IsMatch(characteristics, characteristic_of_the_object, false))
                {
                    propEqCounter++;
                }
            }

            // Any column that neither matched nor was skipped keeps the counter below
            // NeededProp.Length, and the object is rejected.
            if (propEqCounter == NeededProp.Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Поиск дочернего элемента MSAA-объекта при сравнении данных объекта из селектора и получаемого программно
        /// </summary>
        /// <param name="element">Foreground MSAA-объекта</param>
        /// <param name="tbl_Selector">Таблица селектора</param>
        /// <param name="rw_Tbl">Текущий номер дочернего узла селектора</param>
        /// <returns>IAccessible-объект для дочернего элемента. Если дочерний элемент не найден - возвращает null</returns>
        private static IAccessible FindAccessibleChild(IAccessible element, DataTable tbl_Selector, int rw_Tbl,out int chld_id,ref List<object> Prntlsts_For_LastFindedEl,ref int Prnt_Ind)
        {
            // The element must first match row rw_Tbl, with index ignored and child ID 0. Its
            // children are then tested against row rw_Tbl+1: IAccessible children first, with
            // 1-based positions among themselves, then simple children. A simple-child match
            // returns the container and sets chld_id to that child's ID.
            MSAAObject foregroundObj;//foregroundObj <= parent_element
            object[] tchilds;
            int ChildCount;
            chld_id = 0;
            // A null element ends this level with null and chld_id 0.
            if (element == null)
            {
                return null;
            }
            // The child array is sized from accChildCount before the parent row is checked; it is
            // filled only when that check passes.
            tchilds = new object[element.accChildCount];
            foregroundObj = GetMSAAObject(element);
            foregroundObj.accChildId = chld_id;

            
            // If the element does not match its own row, no children are read and the result is
            // null.
            if (isElementEquPrm(foregroundObj, tbl_Selector, rw_Tbl,""))
            {
                AccessibleChildren(element, 0, element.accChildCount, tchilds, out ChildCount);


                if (tchilds != null)
                {
                    // rw_Tbl is passed by value, so this increment only selects the child row
                    // here; the caller's row counter is unchanged.
                    rw_Tbl++;

                    List<MSAAObject> findChlds_IAccessible = new List<MSAAObject>();
                    List<int> findChlds_Id = new List<int>();

                    // Empty slots left in the child array are dropped before children are sorted
                    // into object children and simple IDs.
                    var notNullChilds = from x in tchilds where x != null select x;  //используется чтобы отсеять null со списка дочерних элементов

                    foreach (var chld in notNullChilds)
                    {
                        if (chld is IAccessible)
                        {
                            findChlds_IAccessible.Add(new MSAAObject(chld as IAccessible));
                        }
                        else
                        {
                            findChlds_Id.Add(int.Parse(chld.ToString()));
                        }
                    }

                    // chld_id is preset from the next row's accChildId. When no child matches, the
                    // caller still receives this value. The caller's loop limit keeps rw_Tbl+1
                    // within the table.
                    chld_id = int.Parse(tbl_Selector.Rows[rw_Tbl]["accChildId"].ToString());

                    int countChlds_IAccessible = 0;
                    foreach (MSAAObject chld_o in findChlds_IAccessible)
                    {
                        // The position string is 1-based among IAccessible children only, matching
                        // how GetElInd numbered them when the selector was built.
                        if (isElementEquPrm(chld_o,tbl_Selector,rw_Tbl,(countChlds_IAccessible + 1).ToString()))
                        {
                            // The IAccessible siblings and the index of the match among them are
                            // kept so the caller can try the next sibling when a deeper row fails.
                            Prnt_Ind = countChlds_IAccessible;
                            Prntlsts_For_LastFindedEl.Clear();
                            Prntlsts_For_LastFindedEl = (from x in tchilds where x is IAccessible select x).ToList();
                            return chld_o.MSAA_element;
                        }
                        countChlds_IAccessible++;
                    }

                    int countChlds_Id = 0;
                    // Simple children are tried by retargeting the parent wrapper to each ID in
                    // turn, numbered 1-based among simple children.
                    foreach (int chldId in findChlds_Id)
                    {
                        foregroundObj.accChildId = chldId;
                        if (isElementEquPrm(foregroundObj, tbl_Selector, rw_Tbl, (countChlds_Id + 1).ToString()))
                        {
                            // A simple-child match empties the sibling list, so the caller has no
                            // siblings to retry for this level.
                            Prntlsts_For_LastFindedEl.Clear();
                            chld_id = foregroundObj.accChildId;
                            return foregroundObj.MSAA_element;
                        }
                        countChlds_Id++;
                    }
                }
            }

            return null;
        }
        #endregion

        #region Получение MSAAObject-объектов из XML(-Selector'ов)
        /// <summary>
        /// Returns the highest recorded failing row plus one. Failures at rows [2, 5, 3] give 6,
        /// and an empty list gives -2 + 1 = -1.
        /// </summary>
        private static int GetIndexErrElSelector(List<int> Errors_FndEls)
        {
            int maxErrIndex = -2;
            for (int i = 0; i < Errors_FndEls.Count; i++)
            {
                if (Errors_FndEls[i] > maxErrIndex)
                {
                    maxErrIndex = Errors_FndEls[i];
                }
            }
            return maxErrIndex + 1;
        }

        /// <summary>
        /// Получение всех найденных MSAA0Object-объектов по XML-Selector'у
        /// </summary>
        /// <param name="selector">XML-код Selector'а</param>
        /// <param name="ErrorIndex">Выходной массив. Строка таблицы селектора где найден элемент. Тоесть номер элементра Selector при проходе сначала по tr узлам и потом по tr/td узлам | Если элемент не найден возвращает -1</param>
        /// <returns></returns>
        public static MSAAObject[] GetAllElementsByXmlSelector(string selector, out int ErrorIndex)
        {
            // Collects the element found at each level below the root. On a failed search the
            // array stays null.
            MSAAObject[] GetObjElements;
            ErrorIndex = -1;
            // ErrorIndex ends as -1 on success or as the value from GetIndexErrElSelector on
            // failure.
            GetMSAAObjectsFromXML(selector, out ErrorIndex, out GetObjElements, true);
            return GetObjElements;
        }


        /// <summary>
        ///  Получение MSAA0Object-объекта по XML-Selector'у
        /// </summary>
        /// <param name="xmlSelector">XML-код Selector'а</param>
        /// <param name="ErrorIndexFnd">выходной массив. Строка таблицы селектора где найден элемент. Тоесть номер элементра Selector при проходе сначала по tr узлам и потом по tr/td узлам | Если элемент не найден возвращает -1</param>
        /// <returns></returns>
        public static MSAAObject GetElementByXmlSelector(string xmlSelector, out int ErrorIndexFnd)
        {
            // Same search as the collecting variant, but only the final element is returned; null
            // means not found.
            MSAAObject[] GetObjElements;
            ErrorIndexFnd = -1;
            return GetMSAAObjectsFromXML(xmlSelector, out ErrorIndexFnd, out GetObjElements, false);
        }

        /// <summary>
        /// Row i is matched against the current element, and its child is searched for row i+1. A
        /// failure first tries the matched element's siblings, then the next siblings of ancestors,
        /// then the grandparent's children by slot. objElements is filled only when ret_objElements
        /// is true and the search succeeds.
        /// </summary>
        private static MSAAObject GetMSAAObjectsFromXML(string xmlSelector, out int ErrorIndexFnd, out MSAAObject[] objElements, bool ret_objElements)
        {
            // Row 0 of the table is the root-most UIElement from the selector; the Process element
            // is not part of the table.
            DataTable tblSelector = GetSelectorTblFrmXML(xmlSelector);//Преобразуем считанные из .XML данные в таблицу


            // The search always starts from the cached desktop root. The top entry of a selector
            // built by GetElementFromPoint is that same root.
            IAccessible foregroundObj_IAccess = MSAAObject.accRootElement;//Получаем описание окна представленное COM - объктами IAccessible, запущенным в системе

            // If no root could be resolved this wrapper is null, and the first loop iteration
            // throws when reading its element.
            MSAAObject msaa_foreground_Obj = GetMSAAObject(foregroundObj_IAccess);//создаем MSAAObject-объект для foregroundObj_IAccess

            MSAAObject msaa_parent_Obj = null; //промежуточная переменная для парент-объектов

            object parentChildsForLastFindedObject = null;//найденый чайлд-объекты

            // Holds the IAccessible siblings of the last IAccessible match, filled by
            // FindAccessibleChild; Prnt_Ind is the position being retried in that list.
            List<object> Prntlsts_For_LastFindedEl = new List<object>();

            List<int> errorFindedObject = new List<int>();//Массив с индексами по которым соотеватствующих им элементам Selector'a объекты для них не найдены
            int Prnt_Ind = -1;
            MSAAObject FindedObj_IAccOpt = null;//конечная перменная, которую вернет функция. Объект который необходимо найти

            // Child ID of the last match; 0 unless the match was a simple child.
            int chld_found = 0;//идентификатор найденного дочернего элемента

            int i = 0;//номер дочернего узла селектора (начиная с 1) 1 - это первый дочерний узел tr

            int indexNodeAgain = -1;//вернуться на несколько узлов назад, если очередная нода не совпала. Учитывает сдвиги в сторону. Например есть History(0) и History(1). Если попали в History(1) не в ту ветку, вернмся к History(0).
            int getMoreBackNodes = 0;//номер узла селектора, к которому возвращаемся, если перешли не туда

            ErrorIndexFnd = -1;

            objElements = null;
            List<MSAAObject> all_elements = null;
            if (ret_objElements == true)
                all_elements = new List<MSAAObject>();



            // Stops when i reaches the last row. With four rows, passes for i = 0, 1 and 2 make
            // three descents, and the element then in hand matches row 3. With zero or one row the
            // loop never runs, and the root is returned without being compared.
            while (i < tblSelector.Rows.Count - 1)//Проходим все строки таблицы
            {

                // Before each descent the current element is saved as the parent. After a failed
                // pass the current element is null, so the else branch restores it from that saved
                // parent, which the retry code below may have replaced.
                if (msaa_foreground_Obj.MSAA_element != null)
                {
                    msaa_parent_Obj = new MSAAObject(msaa_foreground_Obj.MSAA_element);
                }
                else
                {
                    // The child ID is copied across as well, so a simple-child position survives
                    // the restore.
                    msaa_foreground_Obj = new MSAAObject(msaa_parent_Obj.MSAA_element);
                    msaa_foreground_Obj.accChildId = msaa_parent_Obj.accChildId;
                }

                // Backtracking lowers i, and once it falls below zero no starting row is left, so
                // the search fails.
                if (i < 0)
                {
                    ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                    return null;
                }
                //параметр chld_found говорит найден ли дочерний элемент

                msaa_foreground_Obj.MSAA_element = FindAccessibleChild(msaa_foreground_Obj.MSAA_element, tblSelector, i, out chld_found, ref Prntlsts_For_LastFindedEl, ref Prnt_Ind);//при нарушении структуры дочернего элемента получаем Null.

                // The child ID is stored even after a failure, taken from the value
                // FindAccessibleChild preset from the table.
                msaa_foreground_Obj.accChildId = chld_found;

                // Failure path: sibling retry first, then the next sibling of the parent, then a
                // slot among the grandparent's children.
                if (msaa_foreground_Obj.MSAA_element == null)//Если в текущей структуре чайлд не был найден
                {
                    // Each failing row is recorded; the highest one decides the reported error
                    // index.
                    errorFindedObject.Add(i);

                    // Sibling retry starts at the position of the last match, so the matched
                    // element itself is tried again first. Each retry checks row i on the sibling
                    // and looks for row i+1 beneath it.
                    if (Prnt_Ind > -1)
                    {
                        if (Prnt_Ind < Prntlsts_For_LastFindedEl.Count)
                        {
                            msaa_parent_Obj = new MSAAObject(Prntlsts_For_LastFindedEl[Prnt_Ind] as IAccessible);

                            // The last collected element is replaced so the returned chain follows
                            // the sibling being retried.
                            if (ret_objElements == true)
                                all_elements[all_elements.Count - 1] = new MSAAObject(Prntlsts_For_LastFindedEl[Prnt_Ind] as IAccessible);

                        }
                        else
                        {
                            // Past the end of the list: -2 followed by the increment below leaves
                            // -1, which ends sibling retries, and the parent is marked exhausted.
                            Prnt_Ind = -2;
                            msaa_parent_Obj.isNotNull = false;
                        }
                        Prnt_Ind++;
                    }

                    // A sibling was set up, so the next pass retries the same row from it.
                    if (msaa_parent_Obj.isNotNull == true && Prnt_Ind > -1) continue;

                    // Siblings are used up; the next step moves to the parent's next sibling.
                    object temp_Parent = msaa_parent_Obj.accParent;
                    //аналогично переход вниз. если нет чайлда, можно вернуться к текущему состоянию и перейти вниз по линии ближе к ст. Foreground
                    if (temp_Parent != null)//может и не потребоваться
                    {
                        msaa_parent_Obj = new MSAAObject(temp_Parent as IAccessible);
                        // accChildId is 0 here, so this navigates from the parent object itself to
                        // its next sibling; with no sibling, isNotNull turns false.
                        msaa_parent_Obj.Navigate(Next, msaa_parent_Obj.accChildId);
                        // The first parent used in this fallback is remembered; its parent is
                        // taken as the grandparent in the last fallback.
                        if (parentChildsForLastFindedObject == null)
                        {
                            parentChildsForLastFindedObject = temp_Parent;
                        }
                        if (indexNodeAgain == -1)
                        {
                            indexNodeAgain = 1;
                        }
                    }


                    // When a next sibling exists, the search resumes from it one row higher, since
                    // that sibling must match row i-1.
                    if (msaa_parent_Obj.isNotNull == true)
                    {
                        i -= 1;
                        indexNodeAgain++;
                        continue;
                    }

                    //Если не получилось найти в родительской структуре то переходим по линии вниз к следующему чайлду напрямую
                    object indexPrnt = null;
                    // The grandparent is taken from the remembered parent when there is one,
                    // otherwise from the current parent wrapper.
                    if (parentChildsForLastFindedObject != null)
                    {
                        indexPrnt = (parentChildsForLastFindedObject as IAccessible).accParent;
                    }
                    else
                    {
                        indexPrnt = msaa_parent_Obj.accParent;
                    }

                    if (indexPrnt != null)
                    {
                        IAccessible indexPrnt_Chld = indexPrnt as IAccessible;
                        if (indexPrnt_Chld != null)
                        {
                            // A grandparent with a single child has no other slot to try, so the
                            // search fails.
                            if (indexPrnt_Chld.accChildCount > 1)
                            {
                                if (indexNodeAgain < indexPrnt_Chld.accChildCount)
                                {
                                    // The last fallback tries the grandparent's children by slot
                                    // number. When slots run out, a slot holds no IAccessible, or
                                    // the grandparent has at most one child, the search fails.
                                    IAccessible Find_Child = SelectIAccessibleChildByNumber(indexPrnt_Chld, indexNodeAgain);
                                    if (Find_Child != null)
                                    {
                                        msaa_parent_Obj = new MSAAObject(Find_Child);
                                    }
                                    else
                                    {
                                        ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                                        return null;
                                    }

                                }
                                else
                                {
                                    ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                                    return null;
                                }
                                // On the first slot fallback the resume row is set to i-1; for a
                                // failure at i=3 the search restarts at row 2 from the chosen
                                // child. Later fallbacks reuse that row.
                                if (indexNodeAgain == 1)
                                {
                                    getMoreBackNodes = i - 1;
                                }
                            }
                            else
                            {
                                ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                                return null;
                            }
                        }
                        // Advances to the next slot of the grandparent for the next fallback.
                        indexNodeAgain++;
                        // getMoreBackNodes keeps its initial 0 when the first slot fallback
                        // happens with indexNodeAgain other than 1, so the search then restarts
                        // from row 0.
                        i = getMoreBackNodes;
                        continue;
                    }
                    else
                    {
                        ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                        return null;
                    }
                }

                // Only children found below the root are collected, so the array holds entries for
                // rows 1 to the last, in order.
                if (ret_objElements == true)
                    all_elements.Add(new MSAAObject(msaa_foreground_Obj.MSAA_element, chld_found));


                // A successful descent moves to the next row with the found child as the current
                // element.
                i++;
            }


            // The result wraps the last element reached together with its child ID; a null element
            // makes the constructor throw.
            FindedObj_IAccOpt = new MSAAObject(msaa_foreground_Obj.MSAA_element, chld_found);//здесь получим целевой объект

            if (FindedObj_IAccOpt.isNotNull == true)
            {
                ErrorIndexFnd = -1;

                // The collected elements are handed out only on success.
                if (ret_objElements == true)
                    objElements = all_elements.ToArray();
                return FindedObj_IAccOpt;
            }
            else
            {
                ErrorIndexFnd = GetIndexErrElSelector(errorFindedObject);
                return null;
            }
        }

        #endregion

        #region Приведение типов

        /// <summary>
        /// Wraps any object as an MSAAObject and returns null for null input. A non-null object
        /// that is not an IAccessible becomes null through the cast, and the constructor then
        /// throws.
        /// </summary>
        private static MSAAObject GetMSAAObject(object Objct)//Приведение к типу Accessibility.IAccessible
        {
            if (Objct != null)
            {
                return new MSAAObject(Objct as IAccessible);
            }
            else
            {
                return null;
            }
        }
        #endregion
    }

}
