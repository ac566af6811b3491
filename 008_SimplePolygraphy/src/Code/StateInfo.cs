/*
 * Summary of a saved state: its id, modification date, surface count, and the product tag stored
 * under Utils.CustomUserKey.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;

namespace SimplePolygraphy.Code
{
    public class StateInfo
    {
        public string StateId;
        public string DateModified;
        public int SurfaceCount;
        public object Tag;

        public StateInfo(string stateId, string dateModified, Product product)
        {
            StateId = stateId;
            DateModified = dateModified;
            SurfaceCount = product.Surfaces.Count;
            object tagValue;
            // Tag stays null when the product has no tag under that key.
            if (product.Tags.TryGetValue(Utils.CustomUserKey, out tagValue))
            {
                Tag = tagValue;
            }
        }
    }
}
