// Stand-in for the vector-object library: the settings the library runs with.
using System.Collections.Generic;
using Aurigma.GraphicsMill.AdvancedDrawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public interface IConfiguration
    {
        /// <summary>Absolute path of the folder that keeps the file cache.</summary>
        string FileCacheFolder { get; }

        /// <summary>Absolute path of the application's font folder.</summary>
        string FontsFolder { get; }

        /// <summary>Fonts of the application's font folder by family; read under LocalFontsLockObject.</summary>
        IReadOnlyDictionary<string, IList<FontData>> LocalFonts { get; }

        object LocalFontsLockObject { get; }

        /// <summary>Fonts installed in the operating system by family.</summary>
        IReadOnlyDictionary<string, IList<FontData>> SystemFonts { get; }

        /// <summary>The registry text drawing takes its fonts from (application and system fonts).</summary>
        FontRegistry FontRegistry { get; }

        /// <summary>When true, PDF output is tagged with the colour profile of its colour space.</summary>
        bool PdfRenderDeviceProfileEnabled { get; }
    }
}
