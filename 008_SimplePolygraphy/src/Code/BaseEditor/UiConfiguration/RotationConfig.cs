using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    public class RotationConfig
    {
        public RotationAlgorithm Algorithm = RotationAlgorithm.Workspace;

        public RotationType Type = RotationType.Rotate90;

        public static RotationConfig GetDefault()
        {
            return new RotationConfig
            {
                Algorithm = RotationAlgorithm.Workspace,
                Type = RotationType.Rotate90
            };
        }
    }
}
