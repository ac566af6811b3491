using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Path = System.IO.Path;

namespace CustomersCanvas.Core.Convert
{
    /// <summary>
    /// Defines template params.
    /// </summary>
    public abstract class BaseTemplate
    {
        /// <summary>
        /// Gets or sets the safety lines.
        /// </summary>
        /// <value>
        /// The safety lines.
        /// </value>
        public List<SafetyLine> SafetyLines = new List<SafetyLine>();

        /// <summary>
        /// Gets or sets the crop marks.
        /// </summary>
        /// <value>
        /// The crop marks.
        /// </value>
        public List<CropMark> CropMarks = new List<CropMark>();

        /// <summary>
        /// Gets or sets the surface template folding lines.
        /// </summary>
        /// <value>
        /// The surface template folding lines.
        /// </value>
        public List<SurfaceTemplate.FoldingLine> FoldingLines = new List<SurfaceTemplate.FoldingLine>();

        /// <summary>
        /// Gets or sets the surface template spines.
        /// </summary>
        /// <value>
        /// The surface template spines.
        /// </value>
        public List<SurfaceTemplate.Spine> Spines = new List<SurfaceTemplate.Spine>();

        /// <summary>
        /// Gets or sets the surface name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Gets or sets background folding mode parameters
        /// </summary>
        public SurfaceTemplate.BgFoldingModeParams BgFoldingMode;

        /// <summary>
        /// Gets or sets the filename of the template.
        /// </summary>
        /// <value>
        /// The filename of the template.
        /// </value>
        protected abstract string FilenameForConfig { get; }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Gets the configuration filename.
        /// </summary>
        /// <value>
        /// The configuration filename.
        /// </value>
        public string ConfigFileName => FilenameForConfig == null
            ? null
            : Path.Combine(Path.GetDirectoryName(FilenameForConfig), $@"{Path.GetFileNameWithoutExtension(FilenameForConfig)}.json");

        /// <summary>
        /// Gets a byte array that contains image bytes and parameters values.
        /// </summary>
        /// <returns>Returns a byte array that contains image bytes and parameters values</returns>
        public virtual byte[] GetBytes(ITemplateConfigShortcutsService templateConfigShortcutsService)
        {
            // The fingerprint appends folding lines, then spines, then background folding params,
            // with no separators, so reordering either list changes the result. Null lists add
            // nothing. Safety lines and crop marks contribute no bytes here.
            var result = new List<byte>();

            if (FoldingLines != null)
            {
                foreach (var fl in FoldingLines)
                {
                    result.AddRange(fl.GetBytes());
                }
            }

            if (Spines != null)
            {
                foreach (var spine in Spines)
                {
                    result.AddRange(spine.GetBytes());
                }
            }

            if (this.BgFoldingMode != null)
            {
                result.AddRange(this.BgFoldingMode.GetBytes());
            }

            return result.ToArray();
        }

        /// <summary>
        /// Computes the file id.
        /// </summary>
        /// <param name="fileName">Name of the file to compute.</param>
        protected virtual byte[] ComputeFileId(string fileName)
        {
            // This is virtual so that a derived type can replace how a file's identifying bytes
            // are computed. Every file-based part of the fingerprint goes through this call.
            return Md5Utils.ComputeFileId(fileName);
        }

        /// <summary>
        /// Folding lines and spines compare element by element in order, and SequenceEqual throws
        /// if either list is null. Safety lines and crop marks are not compared. BgFoldingMode
        /// matches when both are null or their parameter bytes agree.
        /// </summary>
        protected bool Equals(BaseTemplate other)
        {
            var areNamesEqual = Name == other.Name;
            var areFoldingLinesEqual = FoldingLines.SequenceEqual(other.FoldingLines);
            var areSpinesEqual = Spines.SequenceEqual(other.Spines);
            var areBackgroundFoldingModeParams = ReferenceEquals(BgFoldingMode, other.BgFoldingMode)
                || (BgFoldingMode != null && other.BgFoldingMode != null && BgFoldingMode.GetBytes().SequenceEqual(other.BgFoldingMode.GetBytes()));
            return areNamesEqual && areSpinesEqual && areFoldingLinesEqual && areBackgroundFoldingModeParams;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so templates of different derived types are
            // never equal even when their shared fields agree.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((BaseTemplate)obj);
        }
    }

    /// <summary>
    /// Multipage template.
    /// </summary>
    public class MultipageTemplate : BaseTemplate
    {
        /// <summary>
        /// The filename of the multipage file.
        /// </summary>
        public string Filename;

        /// <summary>
        /// The page names of the multipage file.
        /// </summary>
        public string[] Names;

        /// <summary>
        /// The config file is looked up beside the multipage file, with the same name and a .json
        /// extension.
        /// </summary>
        protected override string FilenameForConfig => this.Filename;

        /// <summary>
        /// Gets a byte array that contains image bytes and parameters values.
        /// </summary>
        public override byte[] GetBytes(ITemplateConfigShortcutsService templateConfigShortcutsService)
        {
            // The order is file id, surface name, page names, then the base bytes. Strings are
            // appended without lengths or separators.
            var bytes = new List<byte>();
            bytes.AddRange(ComputeFileId(Filename));

            // A whitespace-only name adds nothing, the same as a null name.
            if (!string.IsNullOrWhiteSpace(Name))
            {
                bytes.AddRange(Encoding.UTF8.GetBytes(Name));
            }

            // Null Names adds nothing, but a null element inside it makes Encoding.GetBytes throw.
            if (Names != null)
            {
                foreach (var name in this.Names)
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(name));
                }
            }

            bytes.AddRange(base.GetBytes(templateConfigShortcutsService));
            return bytes.ToArray();
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
            // An empty path skips the existence check. The error reports the file name without its
            // extension.
            if (!string.IsNullOrEmpty(Filename) && !File.Exists(Filename))
            {
                throw new SurfaceTemplate.TemplateFileNotFound(Path.GetFileNameWithoutExtension(Filename), @"multipage template");
            }

            // This runs after the existence check, so a missing file is reported as not found
            // rather than unsupported. Only IDML passes.
            if (ImageReader.RecognizeFormat(Filename) != FileFormat.Idml)
            {
                throw new SurfaceTemplate.TemplateMediaUnsupportedException(@"Unsupported format for multipage template. Idml files only are supported");
            }
        }

        protected bool Equals(MultipageTemplate other)
        {
            var areFileNamesEqual = Filename == other.Filename;
            // A null array and a non-null array are unequal, even when the non-null one is empty.
            var arePagesNamesEqual = (Names == null && other.Names == null) || Names != null && other.Names != null && Names.SequenceEqual(other.Names);
            return base.Equals(other) && areFileNamesEqual && arePagesNamesEqual;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MultipageTemplate)obj);
        }
    }
}
