/*
 * Builds in-memory SpState product fixtures for tests, each a Product of surfaces, print areas,
 * containers and items. Most fixtures go through one of two builders. CreateSingleItemProduct puts
 * one item on a 400x400 surface and shifts it by 100,100. GetShiftedPrintAreaProduct puts items on
 * a 1000x1000 surface whose 800x800 print area starts at a chosen offset. Image fixtures first
 * register resource files with the library's FileCache, and resource fixtures convert designs
 * through a TemplateConverter resolved from the injector when none is passed.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using Path = System.IO.Path;
using PointF = System.Drawing.PointF;
using Utils = CustomersCanvas.Core.Utils;
using System;

namespace SimplePolygraphy.Code
{
  // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
  using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

  // Available from test projects 
  public static partial class TestStates
  {
    /// <summary>
    /// CodeBase is a file URI, so it goes through Uri.LocalPath before combining.
    /// DirectoryInfo.FullName then normalizes segments such as "..".
    /// </summary>
    public static string CombineWithExecutionAssemblyPath(string additionalPath)
    {
      return new DirectoryInfo(Path.Combine(new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase)).LocalPath, additionalPath)).FullName;
    }

    private static string CombineWithWebAppPath(string additionalPath)
    {
      // MapPath("~") gives null outside a hosted web app, and the method then returns null instead
      // of combining.
      var path = System.Web.Hosting.HostingEnvironment.MapPath("~");
      return path == null ? null : new DirectoryInfo(Path.Combine(path, additionalPath)).FullName;
    }

    /// <summary>
    /// The print area covers the whole surface from the origin and holds a single main container.
    /// Without a name, the product is named after the item type, e.g. "Rectangle_Product" style.
    /// </summary>
    private static SpState CreateSingleItemProduct(Item item, string name = null)
    {
      var product = new Product(null, name ?? item.Type + "_Product");
      var surface = new Surface(400f, 400f);
      product.Surfaces.Add(surface);
      var printArea = new PrintArea(new RectangleF(0, 0, surface.Width, surface.Height)); ;
      surface.PrintAreas.Add(printArea);
      var container = new PrintAreaContainer { Name = CustomersCanvas.Core.Utils.MainContainerName };
      printArea.Containers.Add(container);

      // An item built at the origin ends at 100,100, well inside the 400x400 area. A placeholder's
      // content gets the same shift on the next step, so frame and content stay aligned.
      item.Transform.Translate(100d, 100d);

      (item as PlaceholderItem)?.UpdateFramesAndContent(contentItem => contentItem.Transform.Translate(100d, 100d));

      container.Items.Add(item);
      return new SpState { Product = product };
    }

    /// <summary>
    /// With isRegion, the container's region is 100,100 600x600, which sits inside the 800x800
    /// print area. Every surface gets one default SafetyLine.
    /// </summary>
    public static SpState GetShiftedPrintAreaProduct(
      float shiftX = 100f,
      float shiftY = 100f,
      Item[] items = null,
      string name = null,
      bool isRegion = true)
    {
      // With no items given, a single 10x10 rectangle is used.
      items = items
              ?? new Item[] {
                new RectangleItem {
                  SourceRectangle = new RectangleF(0, 0, 10, 10),
                  Transform = new Transform(1.0, 1.0, 10.0, 10.0, 0.0)
                }
              };
      name = name ?? "ShiftedPrintAreaProduct";

      return new SpState
      {
        Product = new Product(null, name, new Collection<Surface> {
          new Surface(
            1000,
            1000,
            printAreas: new Collection<PrintArea> {
              new PrintArea(
                new RectangleF(shiftX, shiftY, 800, 800),
                new Collection<PrintAreaContainer> {
                  !isRegion ?
                    new PrintAreaContainer(items) {
                      Name = Utils.MainContainerName
                    } :
                    new PrintAreaContainer(items) {
                      Name = Utils.MainContainerName,
                      Region = new RectangleF(100, 100, 600, 600)
                    }
                },
                new Collection<SafetyLine> {
                  new SafetyLine()
                })
            })
        })
      };
    }
    /// <summary>
    /// The single-item overload always builds a container with a region.
    /// </summary>
    public static SpState GetShiftedPrintAreaProduct(
      float shiftX, float shiftY,
      Item item,
      string name)
    {
      return GetShiftedPrintAreaProduct(shiftX, shiftY, new[] { item }, name, true);
    }

    

    /// <summary>
    /// filename is taken relative to TestResourcesPath, and the converter is resolved from the
    /// injector when null.
    /// </summary>
    public static Product GetProductFromTestResources(string filename, TemplateConverter converter = null)
    {
      converter = converter ?? Injector.Instance.Resolve<TemplateConverter>();

      return converter.Convert(Path.Combine(TestResourcesPath, filename));
    }

    public static SpState GetShiftedPrintAreaProductFromResources(string filename, TemplateConverter converter = null, float shiftX = 100f, float shiftY = 100f)
    {
      converter = converter ?? Injector.Instance.Resolve<TemplateConverter>();
      // The shift is passed as the template's Location rather than applied to the print area
      // afterwards.
      var surfaceTemplate = new SurfaceTemplate { DesignFilename = Path.Combine(TestResourcesPath, filename), Location = new PointF(shiftX, shiftY) };
      // Convert returns a tuple, and only its first element, the product, is kept.
      var product = converter.Convert(new[] {surfaceTemplate}).Item1;
      
      // First() throws if the conversion yields no surface or print area. The added safety line
      // has a zero margin.
      product.Surfaces.First().PrintAreas.First().SafetyLines.Add(new SafetyLine{Margin = 0});

      return new SpState { Product = product };
    }
    
    public static SpState GetPlaceholderProduct()
    {
      // The 300x300 image at the origin comes from the cached test1.jpg, and its permissions
      // forbid replacing the picture.
      var imageItem = new ImageItem(FileCache.AddFile(Path.Combine(TestResourcesPath, "test1.jpg")), new PointF(), 300, 300) {
        ImagePermissions = { AllowChangeImage = false },
        AllowedSubfolder = "test/restricted/folder"
      };
      // The frame keeps the image's top-left corner but loses 50 in width and height, e.g. 300x300
      // becomes 250x250, so the content overflows the placeholder frame.
      var frame = imageItem.GetTransformedRectangle();
      frame.Width -= 50;
      frame.Height -= 50;
      var placeholder = new PlaceholderItem {
        Content = imageItem,
        SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(frame.ToRectangleF())
      };
      return CreateSingleItemProduct(placeholder);
    }

    public static SpState GetPlaceholderWithCoverMode()
    {
      var product = GetPlaceholderProduct();
      // The cast assumes the first item returned is the placeholder built by
      // GetPlaceholderProduct.
      var placeholder = (PlaceholderItem)product.Product.AllItems.First();
      placeholder.IsCoverMode = true;
      placeholder.ManipulationPermissions.ResizeGrips.CornerArbitrary = true;
      placeholder.ManipulationPermissions.ResizeGrips.Edge = true;
      return product;
    }

    /// <summary>
    /// The placeholder has no content, a 200x200 rectangular frame and fill resize mode.
    /// </summary>
    public static SpState GetEmptyPlaceholderProduct()
    {
      var placeholder = new PlaceholderItem() {
        SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(0, 0, 200, 200),
        Name = "Empty placeholder",
        ContentResizeMode = PlaceholderItem.ResizeMode.Fill
      };
      var result = CreateSingleItemProduct(placeholder, "EmptyPlaceholderProduct");
      // The fixed Id makes every call yield the same product identifier.
      result.Product.Id = System.Guid.Parse("88888888-0000-4444-4444-cccccccccccc").ToString();
      return result;
    }

    public static SpState GetStubPlaceholderProduct()
    {
      var imageItem = new ImageItem(FileCache.AddFile(Path.Combine(TestResourcesPath, "stub.tiff")), new PointF(), 200);
      // The frame matches the image's transformed rectangle exactly, and the content is flagged as
      // a stub.
      var placeholder = new PlaceholderItem {
        Content = imageItem,
        IsStubContent = true,
        SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(imageItem.GetTransformedRectangle().ToRectangleF()),
        Name = "Stub placeholder",
        ContentResizeMode = PlaceholderItem.ResizeMode.Fill
      };
      var result = CreateSingleItemProduct(placeholder, "StubPlaceholderProduct");
      // As in the empty placeholder fixture, a fixed Id is set, though a different one.
      result.Product.Id = System.Guid.Parse("88888888-0000-0000-4444-cccccccccccc").ToString();
      return result;
    }

    public static SpState GetXmlLikeTextProduct()
    {
      // The text looks like a tag but is stored in a plain text item.
      return CreateSingleItemProduct(new PlainTextItem("<ItIsNotXmlTag>", new PointF(0, 0), "Arial", 10), "XmlLikeTextProduct");
    }

    public static SpState GetRichTextProduct()
    {
      // The span markup is treated as formatted text only because IsRichText is set.
      return CreateSingleItemProduct(new BoundedTextItem(
                                        "<span><span style=\"bold: true; \">123</span></span>", new RectangleF(0, 0, 100, 100),
                                        "Arial", 10) {
                                           IsRichText = true
                                         }, "RichTextProduct");
    }

    public static SpState GetEmptyPlaceholderShiftedProduct()
    {
      var placeholder = new PlaceholderItem() {
        SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(50, 50, 600, 600),
        Name = "Empty placeholder"
      };
      // isRegion is false, so the container has no region. The 600x600 frame at 50,50 stays within
      // the 800x800 print area.
      return GetShiftedPrintAreaProduct(100f, 100f, new Item[] { placeholder }, "EmptyPlaceholderShiftedProduct", false);
    }

    public static SpState GetPlaceholderShiftedProduct()
    {
      var imageItem = new ImageItem(FileCache.AddFile(Path.Combine(TestResourcesPath, "test1.jpg")), new PointF(50, 50), 300);
      var placeholder = new PlaceholderItem() {
        Content = imageItem,
        SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(imageItem.GetTransformedRectangle().ToRectangleF())
      };
      // With a zero shift the print area starts at the surface origin, and the single-item
      // overload adds the container region.
      return GetShiftedPrintAreaProduct(0, 0, placeholder, "PlaceholderShiftedProduct");
    }

    public static SpState GetShapeShiftedProduct()
    {
      // The last LineTo returns to the first point, so the five vertices form a closed polygon.
      var shapeSourcePath = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path();
      shapeSourcePath.MoveTo(261.326f, 240.005f);
      shapeSourcePath.LineTo(114.476f, 277.984f);
      shapeSourcePath.LineTo(32.977f, 150.058f);
      shapeSourcePath.LineTo(129.457f, 33.016f);
      shapeSourcePath.LineTo(270.583f, 88.606f);
      shapeSourcePath.LineTo(261.326f, 240.005f);

      // Only a source path and a name are set on the shape item.
      var item = new ShapeItem() { SourcePath = shapeSourcePath, Name = "Shifted shapeItem" };
      return GetShiftedPrintAreaProduct(100, 100, item, "ShapeShiftedProduct");
    }

    public static SpState GetPathBoundedTextShiftedProduct() {
      // This is the same closed five-vertex polygon as in GetShapeShiftedProduct, used here as the
      // text's bounding path.
      var shapeSourcePath = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path();
      shapeSourcePath.MoveTo(261.326f, 240.005f);
      shapeSourcePath.LineTo(114.476f, 277.984f);
      shapeSourcePath.LineTo(32.977f, 150.058f);
      shapeSourcePath.LineTo(129.457f, 33.016f);
      shapeSourcePath.LineTo(270.583f, 88.606f);
      shapeSourcePath.LineTo(261.326f, 240.005f);
      // The constructor gets empty text, and the initializer then sets the real text and the
      // font's PostScript name.
      var item = new PathBoundedTextItem("") {
          BoundingPaths = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path[] { shapeSourcePath },
          Text = "Lorem ipsum dolor sit amet",
          Font = { PostScriptName = "ArialMT" },
          Name = "Shifted pathBoundedTextItem"
      };
      // The single-item overload puts the text in a container with the default region.
      return GetShiftedPrintAreaProduct(100, 100, item, "PathBoundedTextShiftedProduct");
    }
  }

}
