/*
 * Sorts strings the way a file list does. Compare walks both strings side by side and compares
 * single characters case-insensitively. When both strings are at a digit, CompareNumbers reads one
 * whole digit run from each, using SkipZeros and DigitsEnd, and compares them by value. If
 * everything matches, the remaining length decides, and then an ordinal comparison, so only
 * identical strings compare as equal.
 */
using System;
using System.Collections.Generic;

namespace CustomersCanvas.Core
{
    /// <summary>
    /// Orders names as a file explorer does: case-insensitive, with runs of digits compared by their number ("page2" before "page10").
    /// </summary>
    public class ExplorerComparer : IComparer<string>
    {
        public static readonly ExplorerComparer Instance = new ExplorerComparer();

        public int Compare(string x, string y)
        {
            // Nulls sort before any string, and two nulls are caught by this reference check.
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                // Numeric comparison happens only when both strings are at a digit; "a1" against
                // "ab" compares '1' with 'b' as plain characters.
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    var result = CompareNumbers(x, ref i, y, ref j);
                    if (result != 0)
                        return result;
                }
                else
                {
                    var result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                        return result;
                    i++;
                    j++;
                }
            }
            // The string with fewer characters left sorts first. With equal remainders, an ordinal
            // comparison separates strings that differ only in case or in leading zeros: "a01"
            // against "a1" gives equal numbers with nothing left, and then '0' < '1' puts "a01"
            // first.
            var lengthResult = (x.Length - i).CompareTo(y.Length - j);
            return lengthResult != 0 ? lengthResult : string.Compare(x, y, StringComparison.Ordinal);
        }

        // Compares the digit runs at i and j by value (leading zeros aside) and moves both past their run.
        private static int CompareNumbers(string x, ref int i, string y, ref int j)
        {
            var xStart = SkipZeros(x, i);
            var yStart = SkipZeros(y, j);
            var xEnd = DigitsEnd(x, i);
            var yEnd = DigitsEnd(y, j);
            // The longer run without leading zeros is the bigger number; runs of equal length are
            // compared digit by digit. For "2" against "10", the lengths 1 and 2 put "2" first.
            var result = (xEnd - xStart).CompareTo(yEnd - yStart);
            if (result == 0)
                result = string.CompareOrdinal(x, xStart, y, yStart, xEnd - xStart);
            i = xEnd;
            j = yEnd;
            return result;
        }

        private static int SkipZeros(string s, int start)
        {
            // Stops before the last digit of a zero run, so "000" compares as "0" and not as an
            // empty run.
            while (start < s.Length - 1 && s[start] == '0' && char.IsDigit(s[start + 1]))
                start++;
            return start;
        }

        private static int DigitsEnd(string s, int start)
        {
            while (start < s.Length && char.IsDigit(s[start]))
                start++;
            return start;
        }
    }
}
