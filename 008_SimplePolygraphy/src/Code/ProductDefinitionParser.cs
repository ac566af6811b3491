/*
 * Turns a ProductDefinition into render templates plus a RenderingConfig. Parse takes one of three
 * paths, chosen from the first surface: one multipage template, a folder scan that builds one
 * surface per file index, or the listed surfaces as given. Non-multipage surfaces get default
 * names first. Each is then turned into a SurfaceTemplate and adds its proof and hi-res settings,
 * keyed by template name. Every template passes through FullPathConvert last, which swaps relative
 * design and mockup names for resolved paths and throws HTTP errors when a file can't be resolved.
 * Folder and texture paths are joined with CombineWithinFolder, which refuses paths that resolve
 * outside their base folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using static CustomersCanvas.Core.RenderingConfig;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.IframeApiModel;
using SurfaceTemplate = CustomersCanvas.Core.Convert.SurfaceTemplate;

namespace SimplePolygraphy.Code
{
    public class ProductDefinitionParser
    {
        /// <summary>
        /// Output of Parse: the templates to render and their rendering settings. The multipage
        /// path fills only the default proof and hi-res settings, and the surface path fills only
        /// the per-surface dictionary.
        /// </summary>
        public class Result
        {
            public IEnumerable<BaseTemplate> Templates;
            public RenderingConfig RenderingConfig;
        }

        public Result Parse(ProductDefinition productDefinition)
        {
            // Only the first surface decides the path; if it is a multipage template, any further
            // surfaces are ignored. An empty Surfaces list falls through and yields an empty
            // template list.
            var multipageTemplate = productDefinition.Surfaces.FirstOrDefault() as SurfacesFromMultipageTemplate;
            if (multipageTemplate != null)
            {
                return ParseSurfacesFromMultipageTemplate(productDefinition, multipageTemplate);
            }

            // Names must be filled in before the loop, because template names key partialConfigs
            // and the first print area's name keys the hi-res dictionary, where a null key would
            // throw.
            var normalized = NormalizeSurfaceDefinitions(productDefinition.Surfaces.ToList());


            var templates = new List<SurfaceTemplate>();
            var partialConfigs = new Dictionary<string, SurfaceRendering>();

            foreach (var surface in normalized)
            {
                // The product-level defaults are passed to every surface, and each surface falls
                // back to them on its own.
                var template = Parse(surface,
                    productDefinition.DefaultSafetyLines,
                    productDefinition.DefaultDesignLocation,
                    productDefinition.DefaultCropMarks);

                templates.Add(template);

                var partialConfig = GetSurfaceRendering(surface);

                if (partialConfig != null)
                {
                    // Indexer assignment means that when two surfaces share a name, only the last
                    // one's rendering settings are kept.
                    partialConfigs[template.Name] = partialConfig;
                }
            }

            // On this path the settings go only into PerSurfacePartialConfigs; the default proof
            // and hi-res settings stay unset.
            return new Result
            {
                Templates = templates,
                RenderingConfig = new RenderingConfig
                {
                    PerSurfacePartialConfigs = partialConfigs
                }
            };
        }

        private Result ParseSurfacesFromMultipageTemplate(ProductDefinition productDefinition,
            SurfacesFromMultipageTemplate multipageTemplate)
        {
            // Name is kept only when it holds a {0} placeholder, so "Book" becomes null while
            // "Page {0}" passes through. Safety lines and crop marks come only from the product
            // defaults.
            var result = new MultipageTemplate
            {
                Name = ContainsIndexPlaceholder(multipageTemplate.Name) ? multipageTemplate.Name : null,
                Filename = multipageTemplate.File,
                Names = multipageTemplate.Names,
                SafetyLines = productDefinition.DefaultSafetyLines?.ToList(),
                CropMarks = productDefinition.DefaultCropMarks?.ToList(),
                FoldingLines = multipageTemplate.FoldingLines?.ToList(),
                Spines = multipageTemplate.Spines?.ToList(),
                BgFoldingMode = multipageTemplate.BgFoldingMode
            };

            // FullPathConvert mutates and returns the same object, replacing Filename with the
            // resolved design path or throwing NotFound.
            result = (MultipageTemplate) FullPathConvert(result);

            return new Result
            {
                Templates = new List<BaseTemplate> {result},
                RenderingConfig = new RenderingConfig
                {
                    DefaultProofRendering = multipageTemplate.ProofImage,
                    DefaultHiResOuputRendering = multipageTemplate.HiResOutput,
                }
            };
        }

        private static SurfaceRendering GetSurfaceRendering(SurfaceWithPrintAreas surface)
        {
            // ProofImage is copied even when null, so the returned object is never null;
            // HiResOutput is set only when the first print area carries one.
            var partialConfig = new SurfaceRendering
            {
                ProofImage = surface.ProofImage
            };
            var printArea = surface.PrintAreas?.FirstOrDefault();
            if (printArea?.HiResOutput != null)
            {
                // Only the first print area is read here; Parse rejects surfaces with more than
                // one print area, so no setting is silently dropped.
                partialConfig.HiResOutput = new Dictionary<string, HiResOutputRendering>
                {
                    // Part key should be equal to PrintAreaModel name in resulting template!
                    {printArea.Name, printArea.HiResOutput}
                };
            }
            return partialConfig;
        }

        private IEnumerable<SurfaceWithPrintAreas> NormalizeSurfaceDefinitions(
            IList<BaseSurfaceDefinition> surfaceDefinitions)
        {
            // As in Parse, only the first definition is inspected: a folder definition expands
            // into generated surfaces. Otherwise every definition must be a SurfaceWithPrintAreas,
            // or the Cast throws InvalidCastException when ToArray runs.
            var surfaceFolder = surfaceDefinitions.FirstOrDefault() as SurfacesFromFolder;

            var result = surfaceFolder == null
                ? surfaceDefinitions.Cast<SurfaceWithPrintAreas>().ToArray()
                : ParseSurfacesFromFolder(surfaceFolder);

            // Runs after the folder expansion, so generated surfaces whose name stayed null also
            // get defaults.
            result = NormalizeNames(result);

            return result;
        }

        private IframeApiModel.SurfaceTemplate[] ParseSurfacesFromFolder(SurfacesFromFolder surfacesFromFolder)
        {
            var empty = new string[0];
            // An absent folder setting gives an empty array rather than null, so the
            // ElementAtOrDefault lookups below work the same for every list.
            var designs = surfacesFromFolder.DesignFolder != null
                ? GetFolderTemplates(surfacesFromFolder.DesignFolder, SpConfiguration.Instance.DesignFolderPath)
                : empty;

            var mockups = surfacesFromFolder.MockupFolder?.Up != null
                ? GetFolderTemplates(surfacesFromFolder.MockupFolder.Up, SpConfiguration.Instance.MockupFolderPath)
                : empty;

            var mockupsDown = surfacesFromFolder.MockupFolder?.Down != null
                ? GetFolderTemplates(surfacesFromFolder.MockupFolder.Down, SpConfiguration.Instance.MockupFolderPath)
                : empty;

            var previewMockups = surfacesFromFolder.PreviewMockupFolder?.Up != null
                ? GetFolderTemplates(surfacesFromFolder.PreviewMockupFolder.Up, SpConfiguration.Instance.MockupFolderPath)
                : empty;

            var previewMockupsDown = surfacesFromFolder.PreviewMockupFolder?.Down != null
                ? GetFolderTemplates(surfacesFromFolder.PreviewMockupFolder.Down, SpConfiguration.Instance.MockupFolderPath)
                : empty;

            var mockupsMaxLength = Math.Max(mockups.Length, mockupsDown.Length);

            // The surface count is the longest of the design, mockup-up and mockup-down lists;
            // preview mockups do not raise it, so preview files beyond that count are dropped.
            // Example: 3 designs, 2 up mockups and 0 down mockups give 3 surfaces, the third with
            // a null Up mockup.
            var maxLength = Math.Max(designs.Length, mockupsMaxLength);

            // Finding no files in any of the counted folders is reported as a server error.
            if (maxLength == 0)
            {
                throw ControllerHelper.CreateHttpResponseException(
                    "Files in folders DesignFolder and MockupFolder not found!",
                    HttpStatusCode.InternalServerError);
            }

            // Explicit names are used only when their count matches the surface count exactly; any
            // other length falls back to the placeholder name.
            var names = surfacesFromFolder.Names?.Length == maxLength ? surfacesFromFolder.Names : null;
            var result = new IframeApiModel.SurfaceTemplate[maxLength];
            for (var i = 0; i < result.Length; i++)
            {
                var mockup = new MockupTemplate
                {
                    Up = mockups.ElementAtOrDefault(i),
                    Down = mockupsDown.ElementAtOrDefault(i)
                };
                List<MockupTemplate> previewMockupTemplates = null;
                // A preview mockup entry is created only when at least one side exists at this
                // index; otherwise PreviewMockups stays null. The entry's Name is left unset.
                var down = previewMockupsDown.ElementAtOrDefault(i);
                var up = previewMockups.ElementAtOrDefault(i);
                if (down != null || up != null)
                {
                    previewMockupTemplates = new List<MockupTemplate>(1);
                    var newMockupTemplate = new MockupTemplate
                    {
                        Down = down,
                        Up = up
                    };
                    previewMockupTemplates.Add(newMockupTemplate);
                }
                
                // The placeholder is filled with a 1-based index, so "Side {0}" gives "Side 1",
                // "Side 2" and so on. Without usable names or a placeholder the name stays null,
                // and NormalizeNames later assigns "surface_0" and onward. A name with another
                // format item such as "{1}" makes string.Format throw FormatException.
                var name = names != null ? names[i] :
                    ContainsIndexPlaceholder(surfacesFromFolder.Name) ? string.Format(surfacesFromFolder.Name, i + 1) : null;

                result[i] = new IframeApiModel.SurfaceTemplate
                {
                    Name = name,
                    FoldingLines = surfacesFromFolder.FoldingLines,
                    Spines = surfacesFromFolder.Spines,
                    Mockup = mockup,
                    PreviewMockups = previewMockupTemplates,
                    PrintAreas = new[]
                    {
                        new PrintAreaTemplate
                        {
                            // When there are fewer designs than surfaces, DesignFile stays null
                            // here, and FullPathConvert then skips it rather than rejecting it.
                            DesignFile = designs.ElementAtOrDefault(i),
                        }
                    },
                };
            }
            return result;
        }

        /// <summary>
        /// Mutates the given definitions in place and returns the same array. Blank or whitespace
        /// names get a 0-based positional default, so an unnamed second surface becomes
        /// "surface_1".
        /// </summary>
        private SurfaceWithPrintAreas[] NormalizeNames(SurfaceWithPrintAreas[] surfaceDefinitions)
        {
            for (var i = 0; i < surfaceDefinitions.Length; i++)
            {
                var surfaceDefinition = surfaceDefinitions[i];
                if (string.IsNullOrWhiteSpace(surfaceDefinition.Name))
                {
                    surfaceDefinition.Name = $"surface_{i}";
                }

                if (surfaceDefinition.PrintAreas != null)
                {
                    // Print areas are copied into an array and renamed the same way, for example
                    // "printArea_0". Numbering restarts per surface, so two surfaces can both hold
                    // "printArea_0".
                    surfaceDefinition.PrintAreas = NormalizeNames(surfaceDefinition.PrintAreas.ToArray());
                }
            }
            return surfaceDefinitions;
        }

        private IEnumerable<BasePrintAreaDefinition> NormalizeNames(BasePrintAreaDefinition[] basePrintAreaDefinition)
        {
            for (var i = 0; i < basePrintAreaDefinition.Length; i++)
            {
                var printAreaDefinition = basePrintAreaDefinition[i];
                if (string.IsNullOrWhiteSpace(printAreaDefinition.Name))
                {
                    printAreaDefinition.Name = $"printArea_{i}";
                }
            }

            return basePrintAreaDefinition;
        }

        /// <summary>
        /// Returns extension-less file names joined back under folderName, so a file "back.png" in
        /// folder "cards" becomes "cards" combined with "back". Two files that differ only in
        /// extension give duplicate entries. A missing directory makes Directory.EnumerateFiles
        /// throw.
        /// </summary>
        protected virtual string[] GetFolderTemplates(string folderName, string parentFolderPath)
        {
            return Directory.EnumerateFiles(CombineWithinFolder(parentFolderPath, folderName))
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(f => f, ExplorerComparer.Instance)
                .Select(f => Path.Combine(folderName, f))
                .ToArray();
        }

        private SurfaceTemplate Parse(SurfaceWithPrintAreas surface,
            IEnumerable<SafetyLine> defaultSafetyLines,
            PointF? defaultDesignLocation,
            IEnumerable<CropMark> defaultCropMarks)
        {
            // The three preview lists start empty and are filled in step, so index i in each
            // describes the same preview mockup, null entries included.
            var template = new SurfaceTemplate
            {
                Name = surface.Name,
                Spines = surface.Spines?.ToList(),
                FoldingLines = surface.FoldingLines?.ToList(),
                BgFoldingMode = surface.BgFoldingMode,
                PreviewMockupsNames = new List<string>(),
                PreviewMockupsFileNamesUp = new List<string>(),
                PreviewMockupsFileNamesDown = new List<string>()
            };
            
            // Mockup data comes only from the iframe surface type and a fixed size only from
            // SurfaceDefinition; any other surface type throws.
            if (surface is IframeApiModel.SurfaceTemplate)
            {
                var surfaceTemplate = (IframeApiModel.SurfaceTemplate) surface;
                if (surfaceTemplate.Mockup != null)
                {
                    template.MockupName = surfaceTemplate.Mockup.Name;
                    template.MockupFileNameUp = surfaceTemplate.Mockup.Up;
                    template.MockupFileNameDown = surfaceTemplate.Mockup.Down;
                }

                if (surfaceTemplate.PreviewMockups != null)
                {
                    foreach (var previewMockup in surfaceTemplate.PreviewMockups)
                    {
                        template.PreviewMockupsFileNamesDown.Add(previewMockup.Down);
                        template.PreviewMockupsFileNamesUp.Add(previewMockup.Up);
                        template.PreviewMockupsNames.Add(previewMockup.Name);
                    }
                }
            }
            else if (surface is SurfaceDefinition)
            {
                var surfaceDefinition = (SurfaceDefinition) surface;
                template.Size = new SizeF
                {
                    Width = surfaceDefinition.Width,
                    Height = surfaceDefinition.Height,
                };
            }
            else
            {
                throw new NotImplementedException($"Unexpected {surface.GetType()} type");
            }

            // A surface without print areas produces a template with no design file, area, safety
            // lines or containers.
            var basePrintArea = surface.PrintAreas?.FirstOrDefault();
            if (basePrintArea != null)
            {
                template.PrintAreaName = basePrintArea.Name;

                if (surface.PrintAreas.Count() > 1)
                {
                    throw new NotImplementedException("Surface with multiple print areas is not support yet");
                }

                // The print area's own list wins even when it is empty; the defaults apply only
                // when that list is null.
                template.SafetyLines = basePrintArea.SafetyLines?.ToList()
                                       ?? defaultSafetyLines?.ToList();
                template.CropMarks = basePrintArea.CropMarks?.ToList()
                                     ?? defaultCropMarks?.ToList();

                if (basePrintArea.Containers != null && basePrintArea.Containers.Any())
                {
                    template.Containers = new List<PrintAreaContainer>();
                    foreach (var container in basePrintArea.Containers)
                    {
                        // Null container entries are skipped, and unknown container types keep
                        // only their name.
                        if (container != null)
                        {
                            if (container is SpotColorContainerDefinition spotColorContainerDef)
                            {
                                template.Containers.Add(new SpotColorContainer
                                {
                                    Name = spotColorContainerDef.Name,
                                    PreviewColor = spotColorContainerDef.PreviewColor,
                                    TranslationKey = spotColorContainerDef.TranslationKey
                                });
                            }
                            else if (container is TextureContainerDefinition textureContainerDef)
                            {
                                // The texture name is resolved under DesignImagesPath and throws
                                // BadRequest if it leads outside that folder.
                                template.Containers.Add(new TextureContainer
                                {
                                    Name = textureContainerDef.Name,
                                    PreviewTextureName = textureContainerDef.Texture,
                                    PreviewTextureSource = new ImageItem.ImageSource(
                                        new FileInfo(CombineWithinFolder(SpConfiguration.Instance.DesignImagesPath, textureContainerDef.Texture))),
                                    TranslationKey = textureContainerDef.TranslationKey,
                                });
                            }
                            else
                            {
                                template.Containers.Add(new PrintAreaContainer
                                {
                                    Name = container.Name,
                                });
                            }
                        }
                    }
                }

                if (basePrintArea is PrintAreaTemplate)
                {
                    var printAreaTemplate = (PrintAreaTemplate) basePrintArea;
                    template.DesignFilename = printAreaTemplate.DesignFile;
                    // Location falls back to the product's default design location when the print
                    // area gives none.
                    template.Location = printAreaTemplate.DesignLocation ?? defaultDesignLocation;
                }
                else if (basePrintArea is PrintAreaDefinition)
                {
                    var printAreaDefinition = (PrintAreaDefinition) basePrintArea;
                    template.Area = printAreaDefinition.Bounds;
                }
                else
                {
                    throw new NotImplementedException($"Unexpected {basePrintArea.GetType()} type");
                }
            }

            // Path resolution runs last, so every relative name set above, including the mockup
            // names, is converted or rejected.
            template = (SurfaceTemplate) FullPathConvert(template);

            return template;
        }

        /// <summary>
        /// Replaces relative file names with resolved paths and returns the same instance, which
        /// callers cast back to its concrete type. Design and multipage files must resolve and also
        /// exist on disk, while mockup names only need a non-null resolved path. Being protected
        /// virtual, a subclass can change how names resolve.
        /// </summary>
        protected virtual BaseTemplate FullPathConvert(BaseTemplate template)
            {
            if (template is SurfaceTemplate surfaceIntent)
            {
                if (surfaceIntent.DesignFilename != null)
                {
                    var designTemplateFilePath = ProductTemplatesController.GetDesignFilePath(surfaceIntent.DesignFilename);
                    // GetDesignFilePath falls back to the .psd path of a design that doesn't exist.
                    if (designTemplateFilePath == null || !File.Exists(designTemplateFilePath))
                    {
                        throw ControllerHelper.CreateHttpResponseException($"Design {surfaceIntent.DesignFilename} not found",
                            HttpStatusCode.NotFound);
                    }
                    surfaceIntent.DesignFilename = designTemplateFilePath;
                }

                if (surfaceIntent.MockupFileNameUp != null)
                {
                    var mockupFilePath = ProductTemplatesController.GetMockupFilePath(surfaceIntent.MockupFileNameUp);
                    if (mockupFilePath == null)
                    {
                        throw ControllerHelper.CreateHttpResponseException($"Mockup {surfaceIntent.MockupFileNameUp} not found",
                            HttpStatusCode.NotFound);
                    }
                    surfaceIntent.MockupFileNameUp = mockupFilePath;
                }

                if (surfaceIntent.MockupFileNameDown != null)
                {
                    var mockupFilePath = ProductTemplatesController.GetMockupFilePath(surfaceIntent.MockupFileNameDown);
                    if (mockupFilePath == null)
                    {
                        throw ControllerHelper.CreateHttpResponseException($"Mockup {surfaceIntent.MockupFileNameDown} not found",
                            HttpStatusCode.NotFound);
                    }
                    surfaceIntent.MockupFileNameDown = mockupFilePath;
                }
                if (surfaceIntent.PreviewMockupsFileNamesUp != null)
                {
                    surfaceIntent.PreviewMockupsFileNamesUp = surfaceIntent.PreviewMockupsFileNamesUp
                    .Select(previewMockupFileName =>
                    {
                        // Null preview entries pass through as null, so the Up, Down and Names
                        // lists stay index-aligned.
                        if (previewMockupFileName == null)
                        {
                            return null;
                        }
                        var mockupFilePath = ProductTemplatesController.GetMockupFilePath(previewMockupFileName);
                        if (mockupFilePath == null)
                        {
                            throw ControllerHelper.CreateHttpResponseException(
                                $"Preview mockup {previewMockupFileName} not found",
                                HttpStatusCode.NotFound);
                        }

                        return mockupFilePath;
                    }).ToList();
                }
                if (surfaceIntent.PreviewMockupsFileNamesDown != null)
                {
                    surfaceIntent.PreviewMockupsFileNamesDown = surfaceIntent.PreviewMockupsFileNamesDown
                        .Select(previewMockupFileName =>
                        {
                            if (previewMockupFileName == null)
                            {
                                return null;
                            }
                            var mockupFilePath = ProductTemplatesController.GetMockupFilePath(previewMockupFileName);
                            if (mockupFilePath == null)
                            {
                                throw ControllerHelper.CreateHttpResponseException(
                                    $"Preview mockup {previewMockupFileName} not found",
                                    HttpStatusCode.NotFound);
                            }

                            return mockupFilePath;
                        }).ToList();
                }
            }
            // A multipage template without a Filename is returned unchanged.
            if (template is MultipageTemplate multiTemplateIntent && multiTemplateIntent.Filename != null)
            {
                var multipageTemplateFile = ProductTemplatesController.GetDesignFilePath(multiTemplateIntent.Filename);
                if (multipageTemplateFile == null || !File.Exists(multipageTemplateFile))
                {
                    throw ControllerHelper.CreateHttpResponseException($"Multipage design {multiTemplateIntent.Filename} not found",
                        HttpStatusCode.NotFound);
                }
                multiTemplateIntent.Filename = multipageTemplateFile;
            }

            return template;
        }

        private static bool ContainsIndexPlaceholder(string name)
        {
            // Null or whitespace names never count; "Page {0}" gives true and "Page" gives false.
            return !string.IsNullOrWhiteSpace(name) && name.Contains("{0}");
        }

        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            // An empty or null baseFolder means the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            var separator = Path.DirectorySeparatorChar.ToString();
            // The trailing separator stops a sibling such as C:\data2 from matching the base
            // C:\data. Example: with base C:\data, "..\x" resolves to C:\x and is rejected, while
            // "a\b" resolves to C:\data\a\b and is accepted. Both comparisons ignore case.
            var prefix = basePath.EndsWith(separator) ? basePath : basePath + separator;
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw ControllerHelper.CreateHttpResponseException($"Path {relativePath} is not allowed",
                    HttpStatusCode.BadRequest);
            }
            return fullPath;
        }
    }
}
