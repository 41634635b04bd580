/*
 * Declares the contract for drawing one kind of form item onto a Windows device context and for
 * mapping its rectangle between form units and device units. Implementations receive the drawing
 * origin, zoom and the form's horizontal and vertical resolution on every call instead of storing
 * them.
 */
using System;
using System.Drawing;

namespace Bratalin.Forms.Rendering
{
    /// <summary>
    ///     Responsible for rendering one type of FormItem.
    /// </summary>
    public abstract class FormItemRendererBase
    {
        /// <summary>
        /// Converts a rectangle in form units to device context units, using the origin offset,
        /// zoom and per-axis form resolution.
        /// </summary>
        public abstract Rectangle FormUnitsToDCUnits(Rectangle p_oFormRect,
                                                    int p_iOrigX,
                                                    int p_iOrigY,
                                                    int p_iZoom,
                                                    int p_iFormPPIX,
                                                    int p_iFormPPIY);

        /// <summary>
        /// Maps a device context rectangle back to form units and takes the same origin, zoom and
        /// resolution arguments.
        /// </summary>
        public abstract Rectangle DCUnitsToFormUnits(Rectangle p_oDCRect,
                                                    int p_iOrigX,
                                                    int p_iOrigY,
                                                    int p_iZoom,
                                                    int p_iFormPPIX,
                                                    int p_iFormPPIY);

        /// <summary>
        /// Draws the item into the GDI device context handle p_hDC.
        /// </summary>
        public abstract void Render(FormItemBase p_oItem,
                                    IntPtr p_hDC,
                                    int p_iOrigX,
                                    int p_iOrigY,
                                    int p_iZoom,
                                    int p_iFormPPIX,
                                    int p_iFormPPIY,
                                    string p_sText);
    }
}
