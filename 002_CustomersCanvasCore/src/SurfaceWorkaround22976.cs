using System;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    public class SurfaceWorkaround22976 : IDisposable
    {
        private readonly Surface _surface;
        private readonly Model.Product _oridParentProduct;

        public SurfaceWorkaround22976(Surface surface)
        {
            _surface = surface;
            _oridParentProduct = surface.ParentProduct;
        }

        public void Dispose()
        {
            _surface.ParentProduct = _oridParentProduct;
        }
    }
}
