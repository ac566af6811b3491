/*
 * Captures each print area's parent surface at construction and restores it on Dispose, so a using
 * block can reparent print areas temporarily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    public class PrintAreaParentRestorer : IDisposable
    {
        private class PrintAreaData
        {
            public PrintArea PrintArea;
            public Surface OrigSurface;
        }

        private readonly IEnumerable<PrintAreaData> _printAreas;

        public PrintAreaParentRestorer(PrintArea printArea) : this(new []{printArea})
        {
        }

        public PrintAreaParentRestorer(IEnumerable<PrintArea> printAreas)
        {
            // ToList snapshots the parents now; a lazy Select would read them only at Dispose,
            // after they had been changed.
            _printAreas = printAreas.Select(p => new PrintAreaData
            {
                PrintArea = p,
                OrigSurface = p.ParentSurface,
            }).ToList();
        }

        public void Dispose()
        {
            foreach (var data in _printAreas)
            {
                data.PrintArea.ParentSurface = data.OrigSurface;
            }
        }
    }
}
