using System.Collections.Generic;
using CustomersCanvas.Core;
using System.Linq;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    /// <summary>
    /// The fonts to use in the template.
    /// </summary>
    public class FontList
    {
        /// <summary>
        /// Fonts list for simple configuration mode.
        /// </summary>
        public IList<string> SingleFontList;

        /// <summary>
        /// List of fonts installed in the system.
        /// </summary>
        public IList<string> SystemFonts;

        /// <summary>
        /// List of fonts located in the application directory.
        /// </summary>
        public IList<string> AppFonts;

        /// <summary>
        /// Merge lists to one with override mode.
        /// </summary>
        /// <param name="lists">Lists with override order</param>
        public static FontList Merge(params FontList[] lists)
        {
            return Merge((IEnumerable<FontList>)lists);
        }

        /// <summary>
        /// Merge lists to one with override mode.
        /// </summary>
        /// <param name="lists">Lists with override order</param>
        public static FontList Merge(IEnumerable<FontList> lists)
        {
            lists = lists.Where(l => l != null).ToArray();
            if (!lists.Any())
            {
                return null;
            }

            return lists.Aggregate((acc, current) =>
            {
                if (current.SingleFontList != null)
                {
                    acc.SystemFonts = null;
                    acc.AppFonts = null;
                    acc.SingleFontList = current.SingleFontList;
                }
                else if (current.SystemFonts != null || current.AppFonts != null)
                {
                    acc.SingleFontList = null;
                    if (current.SystemFonts != null)
                    {
                        acc.SystemFonts = current.SystemFonts;
                    }

                    if (current.AppFonts != null)
                    {
                        acc.AppFonts = current.AppFonts;
                    }
                }
                return acc;
            });
        }
    }

    public class FontData
    {
        public string PostScriptName;

        public string Style;

        public string Family;

        public bool Default;

        public bool System;

        public FontData(ExtendedFontData extendedFontData)
        {
            PostScriptName = extendedFontData.PostScriptName;
            Style = extendedFontData.Style;
            Family = extendedFontData.Family;
            Default = extendedFontData.Default;
            System = extendedFontData.System;
        }
    }
}
