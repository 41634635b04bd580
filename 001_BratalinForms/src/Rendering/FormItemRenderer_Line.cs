/*
 * Draws a line item as one GDI segment from its rectangle's top-left corner to its bottom-right
 * corner. Render casts the item, builds a pen from its line type, selects the pen, converts the
 * rectangle to device units, draws, then restores the previous pen and deletes its own.
 * DCUnitsToFormUnits undoes the origin offset and the one-unit vertical shift that
 * FormUnitsToDCUnits applies.
 */
using System;
using System.Drawing;
using Bratalin.Forms.Win32;

namespace Bratalin.Forms.Rendering
{
    public class FormItemRenderer_Line : FormItemRendererBase
    {
        #region Conversion

        public override Rectangle FormUnitsToDCUnits(Rectangle p_oFormRect,
                                                    int p_iOrigX,
                                                    int p_iOrigY,
                                                    int p_iZoom,
                                                    int p_iFormPPIX,
                                                    int p_iFormPPIY)
        {
            // Rectangle is a struct, so this works on a copy and the caller's rectangle is left
            // unchanged.
            var oDCRect = p_oFormRect;
            oDCRect.X = p_iOrigX + Scaling.FormUnitsToDCUnitsX(p_oFormRect.Left, p_iZoom, p_iFormPPIX);
            // Top is moved up one form unit before scaling, so Top=10 is scaled as 9.
            // DCUnitsToFormUnits adds the unit back after scaling.
            oDCRect.Y = p_iOrigY + Scaling.FormUnitsToDCUnitsY(p_oFormRect.Top - 1, p_iZoom, p_iFormPPIY);
            // Width and height are scaled without the origin, so Right and Bottom stay X+Width and
            // Y+Height. A zero-height rectangle therefore gives a horizontal line.
            oDCRect.Width = Scaling.FormUnitsToDCUnitsX(p_oFormRect.Width, p_iZoom, p_iFormPPIX);
            oDCRect.Height = Scaling.FormUnitsToDCUnitsY(p_oFormRect.Height, p_iZoom, p_iFormPPIY);
            return oDCRect;
        }


        public override Rectangle DCUnitsToFormUnits(Rectangle p_oDCRect,
                                                    int p_iOrigX,
                                                    int p_iOrigY,
                                                    int p_iZoom,
                                                    int p_iFormPPIX,
                                                    int p_iFormPPIY)
        {
            var oRect = p_oDCRect;
            // The origin is removed before scaling, the reverse of the forward conversion, which
            // scales first and then adds the origin.
            oRect.Y -= p_iOrigY;
            oRect.X -= p_iOrigX;
            Scaling.DCUnitsToFormUnits(ref oRect, p_iZoom, p_iFormPPIX, p_iFormPPIY);
            // Restores the form unit removed from Top in FormUnitsToDCUnits.
            oRect.Y += 1;
            return oRect;
        }

        #endregion

        #region Render

        public override void Render(FormItemBase p_oItem,
                                    IntPtr p_hDC,
                                    int p_iOrigX,
                                    int p_iOrigY,
                                    int p_iZoom,
                                    int p_iFormPPIX,
                                    int p_iFormPPIY,
                                    string p_sText)
        {
            // Throws InvalidCastException if the item is not a FormItem_Line.
            var oLine = (FormItem_Line)p_oItem;
            var hPen = _createLinePen(oLine, p_iZoom, p_iFormPPIX);
            // The previous pen is kept so it can be selected back before this pen is deleted.
            var hOldPen = GDI.SelectObject(p_hDC, hPen);
            var oDCRect = FormUnitsToDCUnits(oLine.Rectangle,
                                            p_iOrigX,
                                            p_iOrigY,
                                            p_iZoom,
                                            p_iFormPPIX,
                                            p_iFormPPIY);
            // IntPtr.Zero means the previous current position is not returned.
            GDI.MoveToEx(p_hDC, oDCRect.Left, oDCRect.Top, IntPtr.Zero);
            GDI.LineTo(p_hDC, oDCRect.Right, oDCRect.Bottom);
            GDI.SelectObject(p_hDC, hOldPen);
            GDI.DeleteObject(hPen);
        }

        private static IntPtr _createLinePen(FormItem_Line p_oLine, int p_iZoom, int p_iFormPPIX)
        {
            // Line types without a case keep the zeroed style and width.
            LOGPEN oPen = default;
            switch (p_oLine.LineType)
            {
                // Dashed1 to Dashed3 all use the dash style and ignore LineWidth, drawing one
                // scaled form unit wide.
                case EnumLineType.Dashed1:
                case EnumLineType.Dashed2:
                case EnumLineType.Dashed3:
                    oPen.lopnStyle = (int)PENSTYLE.PS_DASH;
                    oPen.lopnWidth.x = Scaling.FormUnitsToDCUnitsX(1, p_iZoom, p_iFormPPIX);
                    break;
                // Dashed4 to Dashed6 use the dot style, also one scaled form unit wide.
                case EnumLineType.Dashed4:
                case EnumLineType.Dashed5:
                case EnumLineType.Dashed6:
                    oPen.lopnStyle = (int)PENSTYLE.PS_DOT;
                    oPen.lopnWidth.x = Scaling.FormUnitsToDCUnitsX(1, p_iZoom, p_iFormPPIX);
                    break;
                case EnumLineType.Normal:
                    oPen.lopnStyle = (int)PENSTYLE.PS_SOLID;
                    oPen.lopnWidth.x = Scaling.FormUnitsToDCUnitsX(p_oLine.LineWidth, p_iZoom, p_iFormPPIX);
                    break;
            }

            // Zero is black as a COLORREF.
            oPen.lopnColor = 0;
            // The caller owns the returned pen, and Render deletes it after drawing.
            return GDI.CreatePenIndirect(out oPen);
        }

        #endregion
    }
}
