/*
 * Abstract base for model objects that gives each one an Id, a Name, a tag dictionary and a
 * version string fetched lazily. A null id is replaced at construction by a new GUID string.
 * Equality and hashing look only at the tag count and the name, so components with different ids
 * or tag contents can compare equal.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Security.Cryptography;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.Model
{
    public abstract class ModelComponent
    {
        public static string UserTagKey = "__CustomUserKey";
        public static string WarningTagKey = "__WarningKey";

        [NotNull]
        [JsonIgnore]
        public readonly Dictionary<string, object> Tags = new Dictionary<string, object>();

        private string _version;

        public string Version 
        {
            get
            {
                // Fetched on the first read and cached in _version, so later reads return the same
                // string.
                if (_version == null)
                    _version = Utils.GetVersion();
                return _version;
            }
        }

        public string Id { get; set; }

        public virtual string Name { get; set; }

        protected ModelComponent(string id = null, string name = "")
        {
            // Only null triggers a new GUID; an empty string is kept as the id.
            Id = id ?? GenerateId();
            Name = name;
        }

        public static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        public override string ToString()
        {
            // A blank or whitespace name falls back to the runtime type's full name.
            if (string.IsNullOrWhiteSpace(Name))
                return GetType().ToString();

            return Name;
        }

        protected bool Equals(ModelComponent other)
        {
            // Only the number of tags is compared, so tags {"a":1} and {"b":2} count as equal.
            return Tags.Count == other.Tags.Count && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((ModelComponent) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Built from the same two values Equals compares, so equal components get equal
                // hashes.
                var hashCode = (Tags != null ? Tags.Count : 0);
                hashCode = (hashCode*397) ^ (Name != null ? Name.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
}
