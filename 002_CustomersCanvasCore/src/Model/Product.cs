using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using System.Text.RegularExpressions;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using AutoMapper;
using BaseItem = CustomersCanvas.Core.ProductModel.Items.BaseItem;

namespace CustomersCanvas.Core.Model
{
    /// <summary>
    /// Represents an entity that encapsulates all product properties bound by relation (product - surface - item) and render only these relationships.
    /// </summary>
    public class Product : ModelComponent
    {
        /// <summary>
        /// Names ending in "surface_" plus digits, in any case, count as generated and are
        /// renumbered on normalization.
        /// </summary>
        private static readonly Regex _surfaceTemplateNameRegex = new Regex(@"surface_\d+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the surfaces collection.
        /// </summary>
        [NotNull]
        public Collection<Surface> Surfaces { get; private set; }

        public WatermarkConfig WatermarkConfig { get; set; }

        [JsonIgnore]
        public Item CurrentItem;

        public Product([CanBeNull]string id = null, [NotNull] string name = "", Collection<Surface> surfaces = null)
            : base(id, name)
        {
            // Surfaces passed in are normalized by position. The handler is attached after this
            // loop, so only later additions go through ItemAdded.
            Surfaces = surfaces ?? new Collection<Surface>();

            for (int item = 0; item < Surfaces.Count; item++)
            {
                var surface = Surfaces[item];
                NormalizeSurface(surface, item);
            }

            // The index comes from the event. For example, an unnamed surface added at index 2
            // becomes "surface_2".
            Surfaces.ItemAdded += (sender, args) => NormalizeSurface(args.Item, args.Index);
        }

        private void NormalizeSurface(Surface surface, int surfaceIndex)
        {
            // A null surface is rejected both in the constructor and when added later.
            if (surface == null)
                throw new ArgumentException("null surface is not acceptable");

            //when deserializing (Newtonsoft.Json) readonly fields are not initialized
            surface.ParentProduct = this;

            //Set temply surface name
            if (string.IsNullOrWhiteSpace(surface.Name) || _surfaceTemplateNameRegex.IsMatch(surface.Name))
                surface.Name = string.Format("surface_{0}", surfaceIndex);
        }

        /// <summary>
        /// Gets a product surface by key.
        /// </summary>
        /// <param name="key">The key by which search needed surface. <c>Surface.Name</c> or surface index in surface collection.</param>
        /// <returns>Surface with the specified key; otherwise <c>null</c>.</returns>
        public Surface GetSurface([NotNull] string key)
        {
            int index;
            // A numeric key is tried as an index first, so "1" returns Surfaces[1] even if another
            // surface is named "1". A numeric key out of range falls through to the name search.
            if (int.TryParse(key, out index))
                if (index >= 0 && Surfaces.Count > index)
                    return Surfaces[index];

            //search by exact surface name
            return Surfaces.FirstOrDefault(surface1 => surface1.Name.Equals(key));
        }

        [JsonIgnore]
        public IEnumerable<BaseItem> AllItems
        {
            // Items are flattened in surface order.
            get { return Surfaces.SelectMany(s => s.AllItems); } 
        }

        protected bool Equals(Product other)
        {
            var equalsOfBase = base.Equals(other);
            // Surfaces are compared pairwise in order, so the same surfaces in a different order
            // are not equal.
            var equalsOfSurfaces = Surfaces.SequenceEqual(other.Surfaces);

            return equalsOfBase && equalsOfSurfaces;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Product) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                // CurrentItem takes part in the hash but not in Equals.
                hashCode = (hashCode * 397) ^ (CurrentItem != null ? CurrentItem.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
