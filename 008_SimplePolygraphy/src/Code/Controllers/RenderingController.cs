using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Renders hi-res outputs, proof images and template thumbnails (api/Rendering).
    /// MINIMAL, TO BE COMPLETED: only the members other code calls; none of them renders yet.
    /// </summary>
    public class RenderingController : ApiController
    {
        public class RenderingData
        {
            public string userId;

            public SpState state;

            public string stateId;

            public Dictionary<string, object> options;
        }

        public class FinishProductDesignResult
        {
            public string stateId;

            public IEnumerable<string> hiResOutputUrls;

            public IEnumerable<IEnumerable<string>> proofImageUrls;
        }

        public Task<FinishProductDesignResult> FinishProductDesign(RenderingData data, HttpContext context)
        {
            throw new NotImplementedException("RenderingController.FinishProductDesign is not written yet.");
        }

        /// <summary>Proof image URLs of the product: per surface, per mockup.</summary>
        public static IEnumerable<IEnumerable<string>> CreateProofImageUrls(HttpContext context, Product product, RenderingConfig renderingConfig,
            string userId, string stateId, Dictionary<string, object> args)
        {
            throw new NotImplementedException("RenderingController.CreateProofImageUrls is not written yet.");
        }

        public static bool IsPsdHasMergedImageFrame(string filePath)
        {
            throw new NotImplementedException("RenderingController.IsPsdHasMergedImageFrame is not written yet.");
        }

        /// <summary>Thumbnail of the template file; returns its file cache id.</summary>
        public string RenderTemplateThumbnail(string filePath, int width, int height)
        {
            throw new NotImplementedException("RenderingController.RenderTemplateThumbnail is not written yet.");
        }

        /// <summary>Thumbnail of the product built from the template file; returns its file cache id.</summary>
        public string RenderTemplateThumbnailByProduct(string filePath, int width, int height, bool fromMergedFrame)
        {
            throw new NotImplementedException("RenderingController.RenderTemplateThumbnailByProduct is not written yet.");
        }
    }
}
