/*
 * Declares font substitution for a whole product or for one text item, each returning strings, and
 * a per-item availability check.
 */
using System.Collections.Generic;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.FontSubstitutionService
{
    public interface IFontSubstitutionService
    {
        ICollection<string> SubstituteFonts(Product product);
        ICollection<string> SubstituteFonts(BaseTextItem textItem);
        bool AllFontsAvalible(BaseTextItem textItem);
    }
}
