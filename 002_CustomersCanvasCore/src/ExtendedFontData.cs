/*
 * Copies a FontData's name, family, style and system flag, and adds the Default flag that
 * CcFontService sets on the chosen face.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using System;

namespace CustomersCanvas.Core
{
    public class ExtendedFontData : FontData
    {
        public Boolean Default;

        public ExtendedFontData(FontData fontData)
        {
            PostScriptName = fontData.PostScriptName;
            Family = fontData.Family;
            Style = fontData.Style;
            System = fontData.System;
        }
    }
}
