/*
 * Groups model items under one container that owns them: the constructor copies any given items,
 * sets each item's ParentContainer to this container and rejects null entries. A handler on the
 * collection's ItemAdded event does the same for items added later. Equality compares the base
 * component, Region, Locked and the items in order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using NLog;
using Color = Aurigma.GraphicsMill.Color;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;

namespace CustomersCanvas.Core.Model
{
	public abstract class BaseContainer : ModelComponent
	{
		#region Properties
		public Collection<BaseItem> Items { get; private set; }

		public ModelComponent ParentComponent;

		public RectangleF? Region;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public bool Locked { get; protected set; }

		[JsonIgnore]
		public BaseMetaContainer CorrespondingMetaContainer;
		#endregion

		protected BaseContainer(IEnumerable<BaseItem> items = null) : base(null, "")
		{
			Items = new Collection<BaseItem>();
			if (items != null)
			{
				Items.AddRange(items);
			}

			void OnItemAdded(BaseItem item)
			{
				if (item == null)
				{
					throw new System.ArgumentException($"null item is not acceptable");
				}
				item.ParentContainer = this;
			}

			// The ItemAdded handler is attached only after this loop, so items passed to the
			// constructor are linked here; a null among them throws ArgumentException.
			foreach (BaseItem item in Items)
			{
				OnItemAdded(item);
			}

			Items.ItemAdded += (sender, args) => { OnItemAdded(args.Item); };
		}

		#region Equality memebers

		protected bool Equals(BaseContainer other)
		{
			return base.Equals(other) 
				&& Region.Equals(other.Region)
				&& Locked.Equals(other.Locked)
				&& Items.SequenceEqual(other.Items);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is BaseContainer && Equals((BaseContainer) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = base.GetHashCode();
				hashCode = (hashCode*397) ^ Region.GetHashCode();
				// Only the item count is hashed, so containers whose items match in order, which
				// Equals accepts, still hash alike.
				hashCode = (hashCode*397) ^ (Items != null ? Items.Count : 0);
				hashCode = (hashCode*397) ^ Locked.GetHashCode();
				return hashCode;
			}
		}
		#endregion
	}
}
