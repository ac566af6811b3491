/*
 * Contract for caching products keyed by their set of templates. Callers can check whether a
 * product is cached and fetch it by templates or by cache id. They can also store it with optional
 * design image names and look up the cache id alone or together with its product.
 */
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using System;
using System.Collections.Generic;

namespace SimplePolygraphy.Code
{
    public interface IProductCachingService
    {
        bool IsProductCached(IEnumerable<BaseTemplate> productTemplates);

        Product GetCachedProduct(IEnumerable<BaseTemplate> productTemplates);

        Product GetCachedProduct(string templatesCacheId);

        void CacheProduct(IEnumerable<BaseTemplate> productTemplates, Product product, List<string> designImageNames = null);

        string FindTemplatesCacheId(IEnumerable<BaseTemplate> productTemplates);

        Tuple<string, Product> FindTemplatesCacheIdAndProduct(IEnumerable<BaseTemplate> productTemplates);
    }
}
