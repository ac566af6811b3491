/*
 * Root of the item hierarchy. It ties each item to its parent container, requires subclasses to
 * accept visitors with and without a result, and exposes the runtime class name as Type. Cloning
 * is shallow, so fields holding objects are shared between the original and the copy.
 */
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public abstract class BaseItem : ModelComponent
    {
        private BaseContainer _parentContainer;
        public abstract void Accept(ItemVisitor visitor);
        public abstract T Accept<T>(ItemVisitor<T> visitor);

        public BaseContainer ParentContainer
        {
            get => _parentContainer;
            // Every assignment, even of the same container, runs the OnParentContainerChanged hook
            // after the field is updated.
            set
            {
                _parentContainer = value;
                OnParentContainerChanged();
            }
        }

        protected virtual void OnParentContainerChanged()
        {
        }
        
        [JsonIgnore]
        public string Type => GetType().Name;

        protected BaseItem() : base(null, "")
        {
        }
        
        protected bool Equals(BaseItem other)
        {
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((BaseItem) obj);
        }

        protected virtual BaseItem ShallowClone()
        {
            // MemberwiseClone copies field values, so the parent container and every other
            // reference-typed field are shared with the original.
            return (BaseItem) MemberwiseClone();
        }
        
        public static TItem ShallowClone<TItem>(TItem item) where TItem : BaseItem
        {
            // Casts the virtual clone back to the caller's static type; an override returning
            // another type would throw InvalidCastException here.
            return (TItem) item.ShallowClone();
        }
    }
}
