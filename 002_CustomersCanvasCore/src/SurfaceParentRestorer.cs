/*
 * Remembers a surface's parent product when created and puts it back on Dispose, so a using block
 * can change the parent for a while.
 */
using System;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    public class SurfaceParentRestorer : IDisposable
    {
        private readonly Surface _surface;
        private readonly Model.Product _origParentProduct;

        public SurfaceParentRestorer(Surface surface)
        {
            _surface = surface;
            _origParentProduct = surface.ParentProduct;
        }

        public void Dispose()
        {
            _surface.ParentProduct = _origParentProduct;
        }
    }
}
