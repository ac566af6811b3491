using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    // The other part of this class (angles) is in RotationConfig.2.cs, whose GetDefault serves both: these fields keep their defaults.
    public partial class RotationConfig
    {
        public RotationAlgorithm Algorithm = RotationAlgorithm.Workspace;

        public RotationType Type = RotationType.Rotate90;
    }
}
