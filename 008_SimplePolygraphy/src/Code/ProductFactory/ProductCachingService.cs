/*
 * Caches products converted from templates in the vector-object library's file cache. The key is
 * an MD5 id of all the templates' bytes joined in order, and the entry is a serialized State
 * stored as product_{id}.json. Every lookup goes through GetCachedProduct(string). It returns null
 * when the entry is absent or when any image the product uses is gone from the file cache. So
 * IsProductCached and FindTemplatesCacheId also deserialize the whole product.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Serialization.Json;
using VoConfiguration = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

namespace SimplePolygraphy.Code.ProductFactory
{
    /// <summary>
    /// Products built from templates, kept in the file cache under the MD5 of the templates' bytes,
    /// so that opening the same templates again skips the conversion.
    /// </summary>
    public class ProductCachingService : IProductCachingService
    {
        private readonly ITemplateConfigShortcutsService _shortcutsService;
        private readonly StateSerializer _stateSerializer;

        public ProductCachingService(ITemplateConfigShortcutsService shortcutsService, StateSerializer stateSerializer)
        {
            _shortcutsService = shortcutsService;
            _stateSerializer = stateSerializer;
        }

        public bool IsProductCached(IEnumerable<BaseTemplate> productTemplates)
        {
            return FindTemplatesCacheId(productTemplates) != null;
        }

        public Product GetCachedProduct(IEnumerable<BaseTemplate> productTemplates)
        {
            return FindTemplatesCacheIdAndProduct(productTemplates)?.Item2;
        }

        public Product GetCachedProduct(string templatesCacheId)
        {
            using (var stream = VoConfiguration.FileCache.GetReadStream(GetStorageId(templatesCacheId), true))
            {
                if (stream == null)
                    return null;

                // Only the Product of the stored State is used; CacheProduct stores a State with
                // nothing else set.
                var product = _stateSerializer.Deserialize<State>(stream).Product;
                // Images can leave the file cache apart from the product entry, for example by
                // age, so a product whose images are gone counts as not cached.
                return CheckProductImagesExist(product) ? product : null;
            }
        }

        public void CacheProduct(IEnumerable<BaseTemplate> productTemplates, Product product, List<string> designImageNames = null)
        {
            using (var stream = new MemoryStream())
            {
                _stateSerializer.Serialize(new State {Product = product}, stream);
                // Rewinds after writing, so the file cache reads the serialized state from its
                // start.
                stream.Position = 0;
                VoConfiguration.FileCache.AddFileWithId(GetStorageId(GetTemplatesCacheId(productTemplates)), stream);
            }
        }

        public string FindTemplatesCacheId(IEnumerable<BaseTemplate> productTemplates)
        {
            return FindTemplatesCacheIdAndProduct(productTemplates)?.Item1;
        }

        public Tuple<string, Product> FindTemplatesCacheIdAndProduct(IEnumerable<BaseTemplate> productTemplates)
        {
            var cacheId = GetTemplatesCacheId(productTemplates);
            var product = GetCachedProduct(cacheId);
            return product == null ? null : Tuple.Create(cacheId, product);
        }

        /// <summary>
        /// Whether every image that the product's items show is still in the file cache.
        /// </summary>
        public static bool CheckProductImagesExist(Product product)
        {
            var storageIds = new List<string>();
            foreach (var item in product.AllItems)
            {
                if (item is ImageItem image)
                    storageIds.Add(image.Source?.StorageId);
                else if (item is PlaceholderItem placeholder)
                    placeholder.UpdateFramesAndContent(content => storageIds.Add((content as ImageItem)?.Source?.StorageId));
            }
            // Items without a source id are skipped. A product with no images counts as complete,
            // since All over an empty list is true.
            return storageIds.Where(id => !string.IsNullOrEmpty(id)).All(VoConfiguration.FileCache.FileExists);
        }

        private string GetTemplatesCacheId(IEnumerable<BaseTemplate> productTemplates)
        {
            // The bytes are concatenated in the given order before hashing, so the same templates
            // in another order give another id.
            var bytes = productTemplates.SelectMany(t => t.GetBytes(_shortcutsService)).ToArray();
            return Md5Utils.ComputeFileIdString(bytes);
        }

        private static string GetStorageId(string templatesCacheId)
        {
            return $"product_{templatesCacheId}.json";
        }
    }
}
