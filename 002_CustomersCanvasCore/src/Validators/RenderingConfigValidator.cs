using System.Collections.Generic;
using System.Linq;

using NLog;

namespace CustomersCanvas.Core.Validators
{
  using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;

  using Model;

  /// <summary>
  /// Validates RenderOptions.
  /// </summary>
  class RenderingConfigValidator
  {
    private readonly Logger _logger;

    public RenderingConfigValidator(Logger logger)
    {
      _logger = logger;
    }

    /// <summary>
    /// Logs warning about inconsistency of output parameters for different print areas.
    /// </summary>
    /// <param name="renderingConfig"></param>
    /// <param name="product"></param>
    public void ValidateConfig(RenderingConfig renderingConfig, Product product)
    {
      var hiResRenderings = product.Surfaces.SelectMany(surface => surface.PrintAreas).Select(renderingConfig.GetHiResOutputRendering).ToArray();

      if (!hiResRenderings.Any())
      {
        return;
      }

      var first = hiResRenderings.First();

      foreach (var other in hiResRenderings.Skip(1))
      {
        CheckNoInconsistentParams(first, other);
      }
    }

    /// <summary>
    /// Checks that all DPI, FileFormat, ColorSpace, Compression, JpgQuality, PdfMetadata and other parameters related to final picture
    /// parameters are the same for different PrintAreas.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="other"></param>
    private void CheckNoInconsistentParams(RenderingConfig.HiResOutputRendering first, RenderingConfig.HiResOutputRendering other)
    {
      List<string> wrongParamList = new List<string>();
      if (!Utils.EqualsOfNullableFloats(first?.Dpi, other?.Dpi, 0.0001))
      {
        wrongParamList.Add("Dpi");
      }
      var firstFormat = first?.FileFormat;
      var otherFormat = other.FileFormat;
      if (firstFormat != otherFormat)
      {
        wrongParamList.Add("FileFormat");
      }
      var firstClrSpace = first?.ColorSpace;
      var otherClrSpace = other.ColorSpace;
      if (firstClrSpace != otherClrSpace)
      {
        wrongParamList.Add("ColorSpace");
      }
      var firstCmpr = first?.Compression;
      var otherCmpr = other.Compression;
      if (firstCmpr != otherCmpr)
      {
        wrongParamList.Add("Compression");
      }
      if (first?.JpegCompressionQuality != other.JpegCompressionQuality)
      {
        wrongParamList.Add("JpegCompressionQuality");
      }
      if (first == null || !first.PdfMetadata.Equals(other.PdfMetadata)) 
      {
        wrongParamList.Add("PdfMetadata");
      }
      if (wrongParamList.Count > 0) 
      {
        // WARN log, do not throw.
        _logger.Warn($"Inconsistent rendering params between surfaces / print areas.Wrong params: {string.Join(", ", wrongParamList)}.");
      }
    }
  }
}
