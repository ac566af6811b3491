// Stand-in for the vector-object library: a placeholder inside a text, written [#Name] or [#Name#Mask].
using System.Linq;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class InStringPlaceholder
    {
        /// <summary>The placeholder as written in the original text, e.g. "[#Phone#999-999-9999]".</summary>
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>Input mask: 9 stands for a digit, a for a letter, * for any character; other characters are literal.</summary>
        public string Mask { get; set; }

        public string Value { get; set; }

        /// <summary>Values the user may choose from, if any.</summary>
        public string[] Values { get; set; }

        /// <summary>The value shown while nothing was entered: the mask with its slots as underscores, or the name.</summary>
        public string GetEmptyValue()
        {
            return string.IsNullOrEmpty(Mask)
                ? Name
                : new string(Mask.Select(c => c == '9' || c == 'a' || c == '*' ? '_' : c).ToArray());
        }

        /// <summary>True while the value is unset or still the empty value.</summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Value) || Value == GetEmptyValue();
        }
    }
}
