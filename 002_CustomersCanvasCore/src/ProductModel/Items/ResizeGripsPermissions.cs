/*
 * Describes the resize grips an item offers: Edge as a flag, and Corner as an ordered list of the
 * library's Arbitrary and Proportional grip-mode names. The constructors and the CornerArbitrary
 * and CornerProportional setters all rebuild Corner through SetCornerValues, which decides the
 * order of the two modes. Edge raises PropertyChanged when its value changes, and Corner when a
 * different array is assigned. Clone copies the array, so a clone never shares it with its source.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ResizeGripsPermissions : ICloneable, INotifyPropertyChanged
    {
        public bool Edge
        {
            get { return _edge; }
            set
            {
                if (_edge == value) return;
                _edge = value;
                OnPropertyChanged("Edge");
            }
        }
        
        public string[] Corner
        {
            get { return _corner; }
            set
            {
                // A null value throws. The check is by reference, so assigning a new array with
                // the same contents still raises PropertyChanged.
                if (value == null) throw new ArgumentNullException("Corner cannot be null");
                if (_corner == value) return;
                _corner = value;
                OnPropertyChanged("Corner");
            }
        }

        /// <summary>
        /// The default allows everything: Edge is true and Corner is [Arbitrary, Proportional].
        /// </summary>
        public ResizeGripsPermissions() : this(true)
        {
        }

        public ResizeGripsPermissions(bool defaultValue) : this(defaultValue, defaultValue)
        {
        }

        /// <summary>
        /// Edge follows arbitrary, not proportional. For example, (true, false) gives Edge false
        /// and Corner [Proportional].
        /// </summary>
        public ResizeGripsPermissions(bool proportional, bool arbitrary, bool arbitraryFirst = true)
        {
            Edge = arbitrary;
            SetCornerValues(proportional, arbitrary, arbitraryFirst);
        }

        /// <summary>
        /// arbitraryFirst matters only when both modes are allowed. Allowing neither mode gives an
        /// empty array, so Corner is never null after construction.
        /// </summary>
        private void SetCornerValues(bool proportional, bool arbitrary, bool arbitraryFirst)
        {
            if (proportional && arbitrary)
                Corner = arbitraryFirst
                    ? new[] {Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Arbitrary, Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Proportional}
                    : new[] {Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Proportional, Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Arbitrary};
            else if (proportional)
                Corner = new[] {Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Proportional};
            else if (arbitrary)
                Corner = new[] {Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Arbitrary};
            else Corner = new string[0];
        }

        [JsonIgnore]
        public bool CornerArbitrary
        {
            get => Corner.Contains(Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Arbitrary);
            // Keeps the current proportional state. If both modes end up allowed, Proportional
            // comes first: from [Proportional], setting true gives [Proportional, Arbitrary].
            set => SetCornerValues(CornerProportional, value, false);
        }

        [JsonIgnore]
        public bool CornerProportional
        {
            get => Corner.Contains(Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions.Proportional);
            // Keeps the current arbitrary state. If both modes end up allowed, Arbitrary comes
            // first: from [Arbitrary], setting true gives [Arbitrary, Proportional].
            set => SetCornerValues(value, CornerArbitrary, true);
        }

        public object Clone()
        {
            // Starts from the default constructor, then overwrites Edge and Corner, so the clone
            // has no PropertyChanged subscribers.
            return new ResizeGripsPermissions {Edge = Edge, Corner = (string[])Corner.Clone()};
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ResizeGripsPermissions) obj);
        }

        public bool Equals(ResizeGripsPermissions other)
        {
            // Corner is compared in order, so [Arbitrary, Proportional] is not equal to
            // [Proportional, Arbitrary]. A null other throws when other.Edge is read.
            return Edge == other.Edge &&
                (Corner == null && other.Corner == null || Corner != null && other.Corner != null && Corner.SequenceEqual(other.Corner));
        }

        bool _edge;
        string[] _corner;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
