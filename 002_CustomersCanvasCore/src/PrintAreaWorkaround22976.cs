using System;
using System.Collections.Generic;
using System.Linq;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    public class PrintAreaWorkaround22976 : IDisposable
    {
        private class PrntAreaData
        {
            public PrintArea PrintArea;
            public Surface OrigSurface;
        }

        private readonly IEnumerable<PrntAreaData> _printAreas;

        public PrintAreaWorkaround22976(PrintArea printArea) : this(new []{printArea})
        {
        }

        public PrintAreaWorkaround22976(IEnumerable<PrintArea> printAreas)
        {
            _printAreas = printAreas.Select(p => new PrntAreaData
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
