/*
 * Lists the high-resolution output files a product's rendering config produces, turns that list
 * into storage ids, and builds proof image ids from each surface's mockup count. ProductArtifacts
 * is the shared source: each artifact holds a surface index, a print area index and an optional
 * channel container index, where -1 means the whole product or the whole surface.
 * CreateHiResOutputIds maps artifacts one to one onto ids, so the artifacts' order and count
 * decide the id array. Every id joins a storage directory, user id, state id and parameters string
 * with underscores.
 */
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using PrintAreaContainerRenderingType = Aurigma.GraphicsMill.AjaxControls.VectorObjects.RenderingType;

namespace SimplePolygraphy.Code
{
     public class ProductArtifactsHelper : IProductArtifactsHelper
    {
        /// <summary>
        /// Prefix for high-resolution ids; GetHiresStorageId reuses it, so callers can rebuild ids
        /// that match CreateHiResOutputIds.
        /// </summary>
        private static readonly string _hiresStorageDir = "hires";
        private static readonly string _proofStorageDir = "proof";

        /// <summary>
        /// Results are produced lazily through yield, so the config is read while the caller
        /// enumerates and not when the method is called.
        /// </summary>
        public IEnumerable<ProductArtifact> ProductArtifacts(Product product, RenderingConfig renderConfig)
        {
            int printAreaIndex = -1;
            int surfaceIndex = -1;
            // Only the whole-product branch reads this; the per-surface branch adds container
            // artifacts based on file format alone.
            bool channelContainersToSeparateFiles = renderConfig.HiResOutputChannelContainersToSeparateFiles.HasValue && renderConfig.HiResOutputChannelContainersToSeparateFiles.Value;

            if (renderConfig.HiResOutputToSeparateFiles.HasValue && renderConfig.HiResOutputToSeparateFiles.Value)
            {
                for (surfaceIndex = 0; surfaceIndex < product.Surfaces.Count; surfaceIndex++)
                {
                    Surface surface = product.Surfaces[surfaceIndex];
                    if (renderConfig.GetSurfaceConfig(surface).HiResOutputToSeparateFiles)
                    {
                        for (printAreaIndex = 0; printAreaIndex < surface.PrintAreas.Count; printAreaIndex++)
                        {
                            yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex };
                            // Container artifacts follow only for non-Tiff formats; their indexes
                            // count the filtered non-Normal containers from 0, not positions in
                            // the full container list.
                            if (renderConfig.GetHiResOutputRendering(surface, surface.PrintAreas[printAreaIndex]).FileFormat != FileFormat.Tiff)
                            {
                                PrintAreaContainer[] channelContainers = surface.PrintAreas[printAreaIndex].Containers.Where(c => c.RenderingType != PrintAreaContainerRenderingType.Normal).ToArray();
                                for (int containerIndex = 0; containerIndex < channelContainers.Length; containerIndex++)
                                {
                                    yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex, containerIndex = containerIndex };
                                }
                            }
                        }
                    }
                    else
                    {
                        // This reset is needed because an earlier surface's per-print-area loop
                        // leaves printAreaIndex at that surface's print area count, which would
                        // otherwise leak into this surface's artifacts.
                        printAreaIndex = -1;
                        yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex };
                        // Format and channel containers come from the first print area, so the
                        // surface needs at least one print area.
                        if (renderConfig.GetHiResOutputRendering(surface, surface.PrintAreas[0]).FileFormat != FileFormat.Tiff)
                        {
                            PrintAreaContainer[] channelContainers = surface.PrintAreas[0].Containers.Where(c => c.RenderingType != PrintAreaContainerRenderingType.Normal).ToArray();
                            if (channelContainers.Any())
                            {
                                for (int containerIndex = 0; containerIndex < channelContainers.Length; containerIndex++)
                                {
                                    yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex, containerIndex = containerIndex };
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Both indexes are still -1 here, which marks a single whole-product artifact.
                yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex };
                if (channelContainersToSeparateFiles)
                {
                    // Uses the largest channel container count of any print area; for example,
                    // counts of 2 and 3 give container artifacts 0, 1 and 2.
                    int maxChannelContainerCount = GetMaxChannelContainerCount(product);
                    if (maxChannelContainerCount > 0)
                    {
                        for (int i = 0; i < maxChannelContainerCount; i++)
                        {
                            yield return new ProductArtifact { surfaceIndex = surfaceIndex, printAreaIndex = printAreaIndex, containerIndex = i };
                        }
                    }
                }
            }
        }

        private int GetMaxChannelContainerCount(Product product)
        {
            // Max throws on an empty sequence, so the product needs at least one print area on
            // some surface.
            return product.Surfaces.SelectMany(s => s.PrintAreas.Select(p => p.Containers.Count(c => c.RenderingType != PrintAreaContainerRenderingType.Normal))).Max();
        }

        public string[] CreateHiResOutputIds(string userId, string stateId, Product product, RenderingConfig renderConfig)
        {
            return ProductArtifacts(product, renderConfig)
                .Select(artifact =>
                {
                    // An index of -1 is resolved to the first surface or print area only to look
                    // up the file format; the id still carries -1.
                    Surface surface = artifact.surfaceIndex == -1 ? product.Surfaces[0] : product.Surfaces[artifact.surfaceIndex];
                    PrintArea printArea = artifact.printAreaIndex == -1
                        ? surface.PrintAreas[0]
                        : surface.PrintAreas[artifact.printAreaIndex];
                    // .Value requires the rendering config to give a file format for this print
                    // area, otherwise it throws.
                    string ext = Common.GetImageExtension(renderConfig.GetHiResOutputRendering(surface, printArea).FileFormat.Value);
                    string containerIndex = artifact.containerIndex.HasValue ? $"_{artifact.containerIndex}" : "";
                    // For example, surface 1, print area -1 and container 0 give "1_-1_0.<ext>",
                    // and with no container "1_-1.<ext>".
                    string parameters = $"{artifact.surfaceIndex}_{artifact.printAreaIndex}{containerIndex}.{ext}";
                    return GetStorageId(_hiresStorageDir, userId, stateId, parameters);
                })
                .ToArray();
        }


        public string[] CreateProofImageIds(string userId, string stateId, Product product, RenderingConfig renderConfig)
        {
            List<string> ids = new List<string>();
            for (int surfaceIndex = 0; surfaceIndex < product.Surfaces.Count; surfaceIndex++)
            {
                Surface surface = product.Surfaces[surfaceIndex];
                string ext = Common.GetImageExtension(renderConfig.GetSurfaceConfig(surface).ProofImage.FileFormat.Value);
                int mockupsCount = product.Surfaces[surfaceIndex].PreviewMockupsCount;
                // One proof id per preview mockup; a surface with zero mockups adds no ids.
                for (int columnIndex = 0; columnIndex < mockupsCount; columnIndex++)
                {
                    // For example, surface 0 and column 2 give "0_2[0x500].<ext>"; the bracketed
                    // part is the same for every id.
                    string parameters = $"{surfaceIndex}_{columnIndex}[0x500].{ext}";
                    ids.Add(GetStorageId(_proofStorageDir, userId, stateId, parameters));
                }
            }
            return ids.ToArray();
        }

        public string GetHiresStorageId(string userId, string stateId, string parameters)
        {
            return GetStorageId(_hiresStorageDir, userId, stateId, parameters);
        }

        public string GetProofStorageId(string userId, string stateId, string parameters)
        {
            return GetStorageId(_proofStorageDir, userId, stateId, parameters);
        }

        private static string GetStorageId(string method, string userId, string stateId, string parameters)
        {
            // For example, directory "proof", user "u", state "s" and parameters
            // "0_2[0x500].<ext>" give "proof_u_s_0_2[0x500].<ext>".
            return string.Format("{0}_{1}_{2}_{3}", method, userId, stateId, parameters);
        }

    }
}
