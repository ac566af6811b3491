/*
 * Stores and loads SpState objects in the shared file cache under an id built from the state id
 * and the user id. Serialize writes the state through the injected StateSerializer into a memory
 * stream and adds it to Configuration.FileCache, generating a state id when none is given and
 * returning it through the ref parameter. Deserialize reads the same entry back as UTF-16 JSON.
 * With validate set, Deserialize returns null instead of a state whose product images are missing
 * or whose cache file has disappeared.
 */
using System;
using System.IO;
using System.Web;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using Autofac;
using Aurigma.GraphicsMill;
using SimplePolygraphy.Code.ProductFactory;

namespace SimplePolygraphy.Code.Serialization
{
    public class FileCacheStateSerializer
    {
        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private static StateSerializer _stateSerializer => Injector.Instance.Resolve<StateSerializer>();

        public static void Serialize(string userId, SpState state, ref string stateId)
        {
            string cacheId;
            Serialize(userId, state, ref stateId, out cacheId);
        }

        public static void Serialize(string userId, SpState state, ref string stateId, out string cacheId)
        {
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");

            if (state == null)
                throw new ArgumentNullException("state");

            stateId = stateId ?? State.GenerateId();
            cacheId = GetCacheId(userId, stateId);
            using (var memStream = new MemoryStream())
            {
                _stateSerializer.Serialize(state, memStream);
                // Rewinds so the cache reads from the start of what was just written.
                memStream.Seek(0, SeekOrigin.Begin);
                Configuration.FileCache.AddFileWithId(cacheId, memStream, false);
            }
        }

        public static SpState Deserialize(string userId, string stateId, bool validate = false)
        {
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");

            if (string.IsNullOrWhiteSpace(stateId))
                throw new ArgumentException("Parameter stateId cannot be null or an empty string.");

            string cacheId = GetCacheId(userId, stateId);
            using (var fileStream = Configuration.FileCache.GetReadStream(cacheId, false))
            {
                // A missing cache entry means there is no saved state, so this returns null
                // instead of throwing.
                if (fileStream == null)
                    return null;

                try
                {
                    // Encoding.Unicode decodes the bytes as UTF-16 little endian.
                    using (var reader = new StreamReader(fileStream, System.Text.Encoding.Unicode))
                    {
                        var json = reader.ReadToEnd();
                        var state = _stateSerializer.Deserialize<SpState>(json);

                        if (validate && !ProductCachingService.CheckProductImagesExist(state.Product))
                        {
                            return null;
                        }

                        return state;
                    }
                }
                catch (FileStorageFileNotFound)
                {
                    if (validate)
                    {
                        return null;
                    }
                    // Without validate, a missing file is passed on to the caller.
                    throw;
                }
            }
        }

        public static string GetCacheId(string userId, string stateId)
        {
            // For example, stateId abc and userId u1 give abc_u1.json.
            return string.Format("{0}_{1}.json", stateId, userId);
        }
    }
}
