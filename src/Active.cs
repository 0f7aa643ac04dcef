using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    /// <summary>
    /// Static helpers that act on the MicroStation session held in Program.microstation, so every
    /// call goes to the active model of that session.
    /// </summary>
    public static class Active
    {
        /// <summary>
        /// Adds an information message to the message center
        /// </summary>
        /// <param name="message">the message to the displayed</param>
        public static void InfoMessage(string message)
        {
            // The empty string is passed as the detail text and the final false keeps the message
            // out of a modal alert, so it only appears in the message center.
            Program.microstation.MessageCenter.AddMessage(message, "", Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.Info, false);
        }

        /// <summary>
        /// draws a point element at the given location with the given color and line weight
        /// </summary>
        /// <param name="color">the color index number</param>
        /// <param name="lineweight">the line thickness / line weight</param>
        /// <param name="sp">the starting point of the line and ending point</param>
        public static void PointDebug(int color, int lineweight, Point3d sp)
        {
            // Start and end are the same point, so the zero-length line shows as a single dot; the
            // point is passed by ref only because the interop call requires it.
            var le = Program.microstation.CreateLineElement2(null, ref sp, ref sp);
            le.Color = color;
            le.LineWeight = lineweight;
            // Goes through AddElement so the debug point is added, redrawn and rewritten like any
            // other placed element.
            AddElement(le);
        }

        /// <summary>
        /// writes the element to the DGN and redraw
        /// </summary>
        /// <param name="e">the element to be written / added</param>
        public static void AddElement(Element e)
        {
            // add element to DGN
            Program.microstation.ActiveModelReference.AddElement(e);

            // draw the element on the view
            e.Redraw(MsdDrawingMode.Normal);

            // rewrite the element to the file
            e.Rewrite();
        }

    }
}
