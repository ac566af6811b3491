// Stand-in for the vector-object library: what the user may do with an object.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class Permission
    {
        public Permission()
            : this(true)
        {
        }

        /// <summary>Sets every Allow* and Show* flag to the given value; NoPrint and NoShow stay off.</summary>
        public Permission(bool defaultValue)
        {
            AllowDelete = AllowDragAndDrop = AllowEditContent = defaultValue;
            AllowMoveHorizontal = AllowMoveVertical = AllowRotate = defaultValue;
            ShowDeleteToolbarButton = ShowDoneButton = ShowEditToolbarButton = ShowHandleButton = defaultValue;
            ShowSelectButton = ShowSelectToolbarButton = defaultValue;
        }

        public bool AllowDelete { get; set; }
        public bool AllowDragAndDrop { get; set; }
        public bool AllowEditContent { get; set; }
        public bool AllowMoveHorizontal { get; set; }
        public bool AllowMoveVertical { get; set; }
        public bool AllowRotate { get; set; }
        public bool NoPrint { get; set; }
        public bool NoShow { get; set; }
        public bool ShowDeleteToolbarButton { get; set; }
        public bool ShowDoneButton { get; set; }
        public bool ShowEditToolbarButton { get; set; }
        public bool ShowHandleButton { get; set; }
        public bool ShowSelectButton { get; set; }
        public bool ShowSelectToolbarButton { get; set; }
        /// <summary>Null leaves the grips to the object kind's default.</summary>
        public ResizeGripsPermissions ResizeGrips { get; set; }
    }

    /// <summary>Resize grips: edge grips on or off, and the corner grip modes by name.</summary>
    public class ResizeGripsPermissions
    {
        public const string Arbitrary = "Arbitrary";
        public const string Proportional = "Proportional";

        public ResizeGripsPermissions()
            : this(true)
        {
        }

        public ResizeGripsPermissions(bool defaultValue)
        {
            Edge = defaultValue;
            Corner = defaultValue ? new[] { Proportional } : new string[0];
        }

        public bool Edge { get; set; }

        public string[] Corner { get; set; }
    }
}
