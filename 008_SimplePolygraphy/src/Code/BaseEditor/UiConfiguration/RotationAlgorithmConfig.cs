using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    // Not the editor's rotation settings (RotationConfig, in RotationConfig.cs): the algorithm and type of a rotation.
    public class RotationAlgorithmConfig
    {
        public RotationAlgorithm Algorithm = RotationAlgorithm.Workspace;

        public RotationType Type = RotationType.Rotate90;

        public static RotationAlgorithmConfig GetDefault()
        {
            return new RotationAlgorithmConfig
            {
                Algorithm = RotationAlgorithm.Workspace,
                Type = RotationType.Rotate90
            };
        }
    }
}
