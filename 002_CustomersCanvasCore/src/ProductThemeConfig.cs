/*
 * Holds product theme entries as a string-keyed dictionary that a custom JSON converter reads and
 * writes. Its typed lookups return null when the key is null or absent, or when the stored value
 * has a different type.
 */
using System.Collections.Generic;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;

namespace CustomersCanvas.Core
{
    [JsonConverter(typeof(ProductThemeConfigConverter))]
    public class ProductThemeConfig : Dictionary<string, object>
    {
        public override int GetHashCode()
        {
            int hash = 47;
            foreach (var kv in this)
            {
                // Each key and value is folded in with multiply-by-397 and XOR, in enumeration
                // order; a null value contributes 0.
                hash = hash * 397 ^ kv.Key.GetHashCode();
                hash = hash * 397 ^ (kv.Value != null ? kv.Value.GetHashCode() : 0);
            }

            return hash;
        }

        public string GetColor(string key)
        {
            if (key != null && ContainsKey(key) && this[key] is string)
            {
                return (string) this[key];
            }

            return null;
        }

        public ItemData GetItemData(string key)
        {
            if (key != null && ContainsKey(key) && this[key] is ItemData)
            {
                return (ItemData) this[key];
            }

            return null;
        }
    }
}
