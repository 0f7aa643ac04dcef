/*
 * Lets the user pick two elements, each a line, arc, line string or complex string, and stores
 * them with their types in the shared separation fields on Program.fdotpmt. Each data click fills
 * one slot. After the first, a fresh instance is installed with the prompt for the second element.
 * After the second, highlights are cleared and control passes to the primitive command events
 * given at install. The reset button cycles through the elements stacked under the cursor, and the
 * next data click takes the one shown.
 */
using System.Collections.Generic;
using System;
using BentleyInt = Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System.Threading;

namespace PavementMarkingTool
{
    /// <summary>
    /// Selecting elements for calculation of the distance between them.
    /// </summary>
    class SelectStripingElementTool : DgnElementSetTool
    {


        /// <summary>
        /// Handed on to every reinstalled instance so the chain keeps it, and started once both
        /// elements are stored.
        /// </summary>
        private BentleyInt.IPrimitiveCommandEvents PrimitiveCommandEvents { get; set; }
        public string ToolName { get; set; }
        /// <summary>
        /// Index into the elements under the cursor, advanced by each reset; -1 means nothing has
        /// been cycled yet, so the first reset picks index 0.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
        public string Prompt { get; set; }
        /// <summary>
        /// Set by reset cycling; when present, the next data click uses it instead of locating
        /// again.
        /// </summary>
        public Element SelectedElement { get; set; }
        /// <summary>
        /// Element highlighted while hovering; its highlight is cleared before each new locate
        /// result.
        /// </summary>
        public Element TentativeElement { get; set; }

        public SelectStripingElementTool()
        {
        }



        protected override string GetToolName()
        {
            return ToolName;
        }

        /// <summary>
        /// IsModifyOriginal
        /// </summary>
        /// <returns></returns>
        protected override bool IsModifyOriginal()
        {
            return false;
        }

        public override bool WantMakeCopy()
        {
            return false;
        }

        protected override bool WantDynamics()
        {
            return false;
        }

        protected override bool NeedAcceptPoint()
        {
            return true;
        }

        protected override bool NeedPointForSelection()
        {
            return true;
        }

        protected override bool WantAdditionalLocate(DgnButtonEvent ev)
        {
            return true;
        }

        protected override bool AcceptIdentifiesNext()
        {
            return true;
        }

        protected override bool WantAutoLocate()
        {
            return true;
        }

        /// <summary>
        /// Starts picking with locate and snap turned on at the innermost component level, and
        /// shows the prompt chosen at install.
        /// </summary>
        protected override void OnPostInstall()
        {
            BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            AccuSnap.SetComponentMode(ComponentMode.Innermost);
            NotificationManager.OutputPrompt(Prompt);
        }

        /// <summary>
        /// Clears the previous hover highlight first, so at most one tentative element stays lit.
        /// Elements other than the four accepted types are rejected with a reason and not kept.
        /// </summary>
        protected override bool OnPostLocate(Bentley.DgnPlatformNET.HitPath hitPath, out string cantAcceptReason)
        {
            cantAcceptReason = string.Empty;

            ElementUtility.ClearHighlightElement(TentativeElement);

            if (hitPath == null)
            {
                cantAcceptReason = "HitPath is null.";
                return false;
            }

            TentativeElement = hitPath.GetCursorElement();

            if (TentativeElement == null)
            {
                cantAcceptReason = "There is no element at cursor.";
                return false;
            }

            if (TentativeElement.ElementType != MSElementType.Line && TentativeElement.ElementType != MSElementType.LineString && TentativeElement.ElementType != MSElementType.Arc && TentativeElement.ElementType != MSElementType.ComplexString)
            {
                TentativeElement = null;
                cantAcceptReason = "This is not a valid element.";
                return false;
            }

            ElementUtility.HighlightElement(TentativeElement);

            return true;

        }

        /// <summary>
        /// No element is ever changed: this reports an error status, and IsModifyOriginal and
        /// WantMakeCopy both return false.
        /// </summary>
        public override StatusInt OnElementModify(Bentley.DgnPlatformNET.Elements.Element element)
        {
            return StatusInt.Error;
        }

        /// <summary>
        /// A restart installs a fresh instance with the same name and events, and its prompt is
        /// recomputed from whether the first slot is filled.
        /// </summary>
        protected override void OnRestartTool()
        {
            InstallNewInstance(ToolName, PrimitiveCommandEvents);
        }

        /// <summary>
        /// The first DoLocate call starts a new search and each later call asks for the next hit
        /// behind it, until none is left. The counter ends the loop after four further calls, so
        /// the list holds at most five elements: the first hit plus up to four more.
        /// </summary>
        private List<Element> ElementsByCursor(DgnButtonEvent ev)
        {
            List<Element> ElementList = new List<Element>();
            HitPath hitPath = DoLocate(ev, true, 1);

            if (hitPath == null)
            {
                return ElementList;
            }

            Element TentativeElement = hitPath.GetHeadElement();

            if (TentativeElement == null)
                return ElementList;

            ElementList.Add(TentativeElement);

            int nEnterLoopCounter = 0;
            int nEnterLoopBreakValue = 4;

            do
            {
                hitPath = DoLocate(ev, false, 1);

                if (hitPath != null)
                {
                    TentativeElement = hitPath.GetHeadElement();
                    if (TentativeElement != null)
                    {
                        ElementList.Add(TentativeElement);
                    }
                }

                nEnterLoopCounter++;

                if (nEnterLoopCounter == nEnterLoopBreakValue)
                {
                    Program.Log("Error: Potential infinite loop.");
                    break;
                }

            } while (hitPath != null);

            return ElementList;


        }

        /// <summary>
        /// Each reset moves to the next element under the cursor and wraps past the end, e.g. with
        /// three stacked elements successive resets select 0, 1, 2, 0. The list is rebuilt on every
        /// press, so cycling relies on the same position giving the same order. With nothing under
        /// the cursor the index returns to -1 and nothing is selected.
        /// </summary>
        protected override bool OnResetButton(Bentley.DgnPlatformNET.DgnButtonEvent ev)
        {
            SelectedIndex++;

            ElementUtility.ClearHighlightElement(SelectedElement);

            SelectedElement = null;

            List<Element> ElementsOfInterest = ElementsByCursor(ev);

            if (ElementsOfInterest.Count == 0)
            {
                SelectedIndex = -1;
                return true;
            }

            if (SelectedIndex > ElementsOfInterest.Count - 1)
            {
                SelectedIndex = 0;
            }

            SelectedElement = ElementsOfInterest[SelectedIndex];

            ElementUtility.HighlightElement(SelectedElement);

            return true;
        }

        public static void InstallNewInstance(string toolName, BentleyInt.IPrimitiveCommandEvents primitiveCommandEvents)
        {

            // The prompt follows the shared state, so an instance installed after the first pick
            // asks for the second element.
            string prompt = Program.fdotpmt.separation_firstline == null ? "Select first element" : "Select second element";
            SelectStripingElementTool tool = new SelectStripingElementTool();
            tool.PrimitiveCommandEvents = primitiveCommandEvents;
            tool.ToolName = toolName;
            tool.Prompt = prompt;
            tool.InstallTool();

            Thread.Sleep(500);

        }


        /// <summary>
        /// Uses the reset-selected element, or locates one at the click. A miss clears all
        /// highlights and returns false without storing anything.
        /// </summary>
        protected override bool OnDataButton(Bentley.DgnPlatformNET.DgnButtonEvent ev)
        {
            if (SelectedElement == null)
            {
                HitPath hitPath = DoLocate(ev, true, 1);

                if (hitPath == null)
                {
                    ElementUtility.RemoveAllHighlightsFromDrawing();
                    return false;

                }

                SelectedElement = hitPath.GetHeadElement();
            }

            if (SelectedElement == null) return false;

            if (Program.fdotpmt.separation_firstline == null)
            {
                // The element is fetched again by ID, so the stored value is the interop element
                // that the separation fields hold.
                Program.fdotpmt.separation_firstline = ElementUtility.GetElementByElementId(SelectedElement.ElementId);
                Program.fdotpmt.separation_firstline.IsHighlighted = true;
                // When none of the three checks matches, firstelementtype keeps whatever value it
                // held before.
                if (Program.fdotpmt.separation_firstline.IsLineElement())
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.line;
                }
                else if (Program.fdotpmt.separation_firstline.IsArcElement())
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.arc;
                }
                else if (Program.fdotpmt.separation_firstline.Type == BentleyInt.MsdElementType.ComplexString)
                {
                    Program.fdotpmt.firstelementtype = mainuserform.ElementType.linecomplex;
                }

            }
            else if (Program.fdotpmt.separation_secondline == null)
            {
                Program.fdotpmt.separation_secondline = ElementUtility.GetElementByElementId(SelectedElement.ElementId);
                Program.fdotpmt.separation_secondline.IsHighlighted = true;
                // As with the first slot, secondelementtype is left unchanged when none of the
                // three checks matches.
                if (Program.fdotpmt.separation_secondline.IsLineElement())
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.line;
                }
                else if (Program.fdotpmt.separation_secondline.IsArcElement())
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.arc;
                }
                else if (Program.fdotpmt.separation_secondline.Type == BentleyInt.MsdElementType.ComplexString)
                {
                    Program.fdotpmt.secondelementtype = mainuserform.ElementType.linecomplex;
                }

            }


            // Until the second slot is filled, a new instance is installed to ask for it; once
            // both are stored, highlights are removed and the stored primitive command starts. If
            // both slots were already filled on entry, nothing is stored and the primitive starts
            // at once.
            if (Program.fdotpmt.separation_secondline == null)
            {
                InstallNewInstance(ToolName, PrimitiveCommandEvents);
            }
            else
            {
                ElementUtility.RemoveAllHighlightsFromDrawing();
                Program.microstation.CommandState.StartPrimitive(PrimitiveCommandEvents, false);

            }

            return true;
        }

    }

}
