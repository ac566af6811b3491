// Stand-in for the vector-object library: a layer of a canvas, holding vector objects in drawing order.
using System;
using System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class Layer
    {
        public Layer()
        {
            UniqueId = Guid.NewGuid().ToString();
            Name = "";
            Visible = true;
            VObjects = new Collection<VObject>();
        }

        public string UniqueId { get; set; }

        public string Name { get; set; }

        public bool Visible { get; set; }

        public bool Locked { get; set; }

        /// <summary>The area (in points) the layer's objects are meant to stay in (not a clip); null for no limit.</summary>
        public RectangleF? Region { get; set; }

        public RenderingType RenderingType { get; set; }

        public Collection<VObject> VObjects { get; }
    }
}
