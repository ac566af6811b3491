/*
 * Holds the names of the user-editable print-area containers and selects those containers from a
 * print area.
 */
using System.Collections.Generic;
using System.Linq;
using CustomersCanvas.Core.Model;

namespace SimplePolygraphy.Code
{
    public static class App
    {
        public static readonly string MainContainerName = "Main";
        public static readonly string BgContainerName = "Background";

        public static IEnumerable<PrintAreaContainer> GetUserEditContainers(PrintArea printArea)
        {
            var containerNames = new[] { MainContainerName, BgContainerName };
            // The match is exact and case-sensitive, and the containers keep the order they have
            // in printArea.Containers.
            return printArea.Containers.Where(c => containerNames.Contains(c.Name));
        }
    }
}
