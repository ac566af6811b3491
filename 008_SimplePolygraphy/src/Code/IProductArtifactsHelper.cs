/*
 * Contract for listing a product's artifacts and for building storage ids for hi-res outputs and
 * proof images. Each id is built from a user, a state, a product and a rendering config, or from
 * raw parameters.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using System.Collections.Generic;

namespace SimplePolygraphy.Code
{
    public interface IProductArtifactsHelper
    {
        IEnumerable<ProductArtifact> ProductArtifacts(Product product, RenderingConfig renderConfig);
        string[] CreateHiResOutputIds(string userId, string stateId, Product product, RenderingConfig renderConfig);
        string[] CreateProofImageIds(string userId, string stateId, Product product, RenderingConfig renderConfig);
        string GetHiresStorageId(string userId, string stateId, string parameters);
        string GetProofStorageId(string userId, string stateId, string parameters);
    }

    /// <summary>
    /// Locates one artifact by surface and print-area index. containerIndex is nullable, so an
    /// artifact may carry no container index.
    /// </summary>
    public struct ProductArtifact
    {
        public int surfaceIndex;
        public int printAreaIndex;
        public int? containerIndex;
    }
}
