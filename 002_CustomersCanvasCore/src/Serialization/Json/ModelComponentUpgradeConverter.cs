/*
 * Base for converters that bring stored JSON up to date before it is deserialized. A subclass
 * supplies the ordered list of UpgradeAlgorithm entries. ReadJson applies each entry whose
 * VersionPattern includes the current version, then reads the result with this converter taken off
 * the serializer, so the ordinary contract does the work. Because the version is rewritten after
 * each step, one pass can chain steps, 1.0.0 to 2.0.0 to 3.0.0, when the list runs from oldest to
 * newest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    /// <summary>
    /// Reads a model component saved by an older version: the upgrades whose version pattern matches the
    /// stored "version" run in order, each one moving the JSON on to its target version, before the
    /// component is read as usual.
    /// </summary>
    public abstract class ModelComponentUpgradeConverter : JsonConverter
    {
        private const string _versionPropertyName = "version";

        protected abstract List<UpgradeAlgorithm> UpgradeAlgorithms { get; }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jObject = JObject.Load(reader);
            var version = jObject[_versionPropertyName]?.Value<string>();

            try
            {
                foreach (var algorithm in UpgradeAlgorithms)
                {
                    // A component with no "version" property skips every upgrade and is read as it
                    // is.
                    if (version == null || !algorithm.Pattern.IsMatch(version))
                        continue;

                    jObject = algorithm.Upgrade(jObject, serializer);
                    version = algorithm.TargetVersion;
                    // Writing the target version back means the next algorithm's pattern is tested
                    // against the upgraded version, and the JSON being read carries it too.
                    jObject[_versionPropertyName] = version;
                }
            }
            catch (Exception e)
            {
                // Any failure while matching or upgrading, such as a version part that is not a
                // number, is wrapped with the type name and the version reached so far.
                throw new ModelComponentUpgradeConverterException($"Cannot upgrade {objectType.Name} of version {version}", e);
            }

            serializer.Converters.Remove(this);
            try
            {
                return jObject.ToObject(objectType, serializer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
        }

        public class UpgradeAlgorithm
        {
            public UpgradeAlgorithm(string versionPattern, string targetVersion, Func<JObject, JsonSerializer, JObject> upgrade)
                : this(new VersionPattern(versionPattern), targetVersion, upgrade)
            {
            }

            public UpgradeAlgorithm(VersionPattern pattern, string targetVersion, Func<JObject, JsonSerializer, JObject> upgrade)
            {
                Pattern = pattern;
                TargetVersion = targetVersion;
                Upgrade = upgrade;
            }

            public VersionPattern Pattern { get; }

            public string TargetVersion { get; }

            public Func<JObject, JsonSerializer, JObject> Upgrade { get; }
        }

        /// <summary>
        /// A range of versions "major.minor.build", both ends included; "*" stands for any number.
        /// </summary>
        public class VersionPattern
        {
            private readonly int[] _from;
            private readonly int[] _to;

            /// <summary>
            /// A single pattern serves as both ends of the range. "2.*" reads as 2.0.0 to
            /// 2.MaxValue.MaxValue, so it matches every 2.x.y.
            /// </summary>
            public VersionPattern(string pattern) : this(pattern, pattern)
            {
            }

            public VersionPattern(string from, string to)
            {
                // A wildcard or missing part becomes 0 at the lower end and int.MaxValue at the
                // upper end, so both ends are inclusive.
                _from = Parse(from, 0);
                _to = Parse(to, int.MaxValue);
            }

            public bool IsMatch(string version)
            {
                // The tested version pads missing parts with 0, so "2.1" is checked as 2.1.0; a
                // "*" inside the version itself also reads as 0.
                var parts = Parse(version, 0);
                return Compare(parts, _from) >= 0 && Compare(parts, _to) <= 0;
            }

            private static int[] Parse(string version, int wildcard)
            {
                // int.Parse throws on a part that is not a number; more than three parts are kept
                // as they are.
                var parts = version.Split('.').Select(x => x == "*" ? wildcard : int.Parse(x)).ToList();
                while (parts.Count < 3)
                    parts.Add(wildcard);
                return parts.ToArray();
            }

            private static int Compare(int[] left, int[] right)
            {
                for (var i = 0; i < Math.Min(left.Length, right.Length); i++)
                {
                    if (left[i] != right[i])
                        return left[i].CompareTo(right[i]);
                }

                return 0;
            }
        }
    }
}
