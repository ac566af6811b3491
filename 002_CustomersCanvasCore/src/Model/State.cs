/*
 * Combines several product states into one: every surface from every input state is collected in
 * order and paired with its per-surface rendering settings. Each surface is then renamed so names
 * are unique, given fresh ids, and added to a single new product. UI settings and the default
 * proof and high-resolution rendering come from the first state only. Names are normalized in two
 * passes, template-like names first and duplicates second, before Merge keys the merged rendering
 * settings by each surface's final name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CustomersCanvas.Core.Model
{
    public class Watermark
    {
        public string StorageId { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class State
    {
        /// <summary>
        /// Not anchored at the start, so any name ending in surface_ plus digits matches, such as
        /// back_surface_3.
        /// </summary>
        private static readonly Regex _surfaceTemplateNameRegex = new Regex(@"surface_\d+$", RegexOptions.Compiled);
        public Product Product { get; set; }

        public RenderingConfig RenderingConfig { get; set; }

        public UiConfig UiConfig { get; set; }

        /// <summary>
        /// Returns a new GUID in its default hyphenated string form.
        /// </summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        public static TState Merge<TState>(params TState[] states)
            where TState : State, new()
        {
            return Merge((IEnumerable<TState>)states);
        }

        /// <summary>
        /// Throws from First when states is empty, and the first state's RenderingConfig must be
        /// set. The sequence is enumerated twice, once for First and once for the surfaces.
        /// </summary>
        public static TState Merge<TState>(IEnumerable<TState> states)
            where TState : State, new()
        {
            var product = new Product(null, "");
            var first = states.First();
            var result = new TState
            {
                UiConfig = first.UiConfig,
                Product = product,
                RenderingConfig = new RenderingConfig
                {
                    DefaultHiResOuputRendering = first.RenderingConfig.DefaultHiResOuputRendering,
                    DefaultProofRendering = first.RenderingConfig.DefaultProofRendering,
                    PerSurfacePartialConfigs = new Dictionary<string, RenderingConfig.SurfaceRendering>()
                }
            };

            // Each config was looked up by the surface's original name, so it stays paired with
            // its surface and is stored under the name left after renaming. Surfaces without a
            // config get no dictionary entry.
            foreach (var surfWithConfig in NormalizeSurfaceNames(GetSurfaceTuples(states)))
            {
                var surface = surfWithConfig.Item1;
                var config = surfWithConfig.Item2;
                surface = RegenIds(surface);
                product.Surfaces.Add(surface);
                if (config != null)
                {
                    result.RenderingConfig.PerSurfacePartialConfigs[surface.Name] = config;
                }
            }

            return result;
        }

        private static Surface RegenIds(Surface surface)
        {
            // Mockup must be non-null. Ids are replaced on the surface, its mockup, its print
            // areas and their containers, the mockup's down and up containers, and all items.
            var allComponents = new ModelComponent[] {surface, surface.Mockup}
                .Concat(surface.PrintAreas)
                .Concat(surface.PrintAreas.SelectMany(p => p.Containers))
                .Concat(surface.Mockup.DownContainers.Concat(surface.Mockup.UpContainers))
                .Concat(surface.AllItems);

            foreach (var component in allComponents)
            {
                component.Id = Guid.NewGuid().ToString();
            }

            return surface;
        }

        private static IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> GetSurfaceTuples<TState>(IEnumerable<TState> states)
            where TState : State, new()
        {
            return states.SelectMany(state =>
            {
                // A missing per-surface dictionary is treated as empty, which gives every surface
                // of that state a null config.
                var perSurfaceConfigs = state.RenderingConfig.PerSurfacePartialConfigs ??
                                        new Dictionary<string, RenderingConfig.SurfaceRendering>();
                return state.Product.Surfaces.Select(
                    surf =>
                        Tuple.Create(surf,
                            perSurfaceConfigs.ContainsKey(surf.Name) ? perSurfaceConfigs[surf.Name] : null));
            });
        }

        private static IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> NormalizeSurfaceNames(IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> surfaces)
        {
            surfaces = RenameSurfacesWithTemplateNames(surfaces);
            surfaces = RenameSurfacesWithSameNames(surfaces);
            return surfaces;
        }

        private static IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> RenameSurfacesWithTemplateNames(
            IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> surfaces)
        {
            // ToArray fixes the order, so the index i counts across all merged surfaces rather
            // than per state. With state A holding surface_0 and Back, and state B holding
            // surface_0, B's surface becomes surface_2 and no duplicate remains.
            var surfaceTuples = surfaces.ToArray();
            for (var i = 0; i < surfaceTuples.Length; ++i)
            {
                var surface = surfaceTuples[i].Item1;
                if (_surfaceTemplateNameRegex.IsMatch(surface.Name))
                {
                    surface.Name = $"surface_{i}";
                }
            }
            return surfaceTuples;
        }

        private static IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> RenameSurfacesWithSameNames(IEnumerable<Tuple<Surface, RenderingConfig.SurfaceRendering>> surfaceTuples)
        {
            var surfaces = surfaceTuples.Select(t => t.Item1).ToList();
            // Names are captured before any rename, so every member of a duplicate group gets a
            // suffix, including the first. Two surfaces named Front both become Front_ followed by
            // the first eight hex characters of a new GUID.
            var currentNames = surfaces.Select(s => s.Name).ToList();

            foreach (var surface in surfaces)
            {
                if (currentNames.Count(n => n == surface.Name) > 1)
                {
                    surface.Name = $"{surface.Name}_{Guid.NewGuid().ToString().Substring(0, 8)}";
                }
            }

            // Returns the same tuples it received; only the surface names have changed.
            return surfaceTuples;
        }
    }
}
