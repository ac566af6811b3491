/*
 * Builds sample SpState objects that each hold one freshly made Product with mockup layers, print
 * areas, safety lines and items, for exercising mockup and preview rendering. Each method creates
 * a Surface, attaches mockup containers to the surface's Mockup (down or up) and adds a PrintArea
 * holding a PrintAreaContainer, then wraps the product in a new SpState. Image files are
 * registered through Configuration.FileCache and found under TestResourcesPath. The methods share
 * no state between calls and can be called in any order.
 */
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using VectorPath = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;

namespace SimplePolygraphy.Code
{
    public static partial class TestStates
    {
        public static SpState GetDownMockupProduct()
        {
            // A new Guid per call gives every generated product a distinct id.
            Product product = new Product(Guid.NewGuid().ToString(), "DownMockupProduct");
            Surface surface;
            product.Surfaces.Add(surface = new Surface(800, 800));

            // The file is registered once, and the returned cache path feeds both image items
            // below, so both containers show the same picture.
            var path1 = Configuration.FileCache.AddFile(Path.Combine(TestResourcesPath, "tshirt.jpg"));
            // This container covers the whole 800 by 800 surface and is flagged NoPrint.
            surface.Mockup.DownContainers.Add(new MockupContainer(new Item[] { new ImageItem(path1, new PointF(0, 0), 800, 800) }) { NoPrint = true });
            // This copy of the same image is flagged NoShow and given a Size of 1100 by 1100,
            // unlike the 800 by 800 surface and the other container.
            surface.Mockup.DownContainers.Add(new MockupContainer(new Item[] { new ImageItem(path1, new PointF(0, 0), 800, 800) }) { NoShow = true, Size = new SizeF(1100, 1100) });

            // FromLTRB takes edges, not a size: 574 - 222 = 352 wide and 747 - 147 = 600 high.
            var printArea = new PrintArea(RectangleF.FromLTRB(222, 147, 574, 747));
            surface.PrintAreas.Add(printArea);

            // The rectangle is taken from the print area bounds, so it is 352 by 600 with a 1 unit
            // black border and transparent fill.
            printArea.Containers.Add(new PrintAreaContainer(new Item[] { new RectangleItem() { SourceRectangle = new RectangleF(0, 0, printArea.Bounds.Width, printArea.Bounds.Height), BorderWidth = 1, BorderColor = RgbColor.Black, FillColor = RgbColor.Transparent }}));

            return new SpState { Product = product };
        }

        public static SpState GetUpMockupProduct()
        {
            Product product = new Product(Guid.NewGuid().ToString(), "UpMockupProduct");
            Surface surface;
            product.Surfaces.Add(surface = new Surface(673f, 673f));

            // The same cached file is used by both up containers below.
            var path2 = Configuration.FileCache.AddFile(Path.Combine(TestResourcesPath, "round.psd"));
            // This copy is flagged NoShow with a 1000 by 1000 Size, while the surface is 673 by
            // 673.
            surface.Mockup.UpContainers.Add(new MockupContainer(new Item[] { new ImageItem(path2, new PointF(0f, 0f), 673f, 673f) }) { NoShow = true, Size = new SizeF(1000f, 1000f) });
            // Unlike the previous container, this one keeps the surface's image size and is only
            // flagged NoPrint.
            surface.Mockup.UpContainers.Add(new MockupContainer(new Item[] { new ImageItem(path2, new PointF(0f, 0f), 673f, 673f) }) { NoPrint = true });

            // A 50 unit margin on every side of the 673 surface leaves a 573 by 573 print area.
            var printArea = new PrintArea(RectangleF.FromLTRB(50, 50, 623f, 623f));
            surface.PrintAreas.Add(printArea);

            // The text box is sized from the print area bounds, 573 by 573, so the long sample
            // text wraps inside it at size 45.
            printArea.Containers.Add(new PrintAreaContainer(new BaseItem[] { new BoundedTextItem
                                                                { TextRectangle = new RectangleF(0, 0,printArea.Bounds.Width, printArea.Bounds.Height),
                                                                    Text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua",
                                                                    Font = { PostScriptName = "ArialMT", Size = 45}
                                                                } }));
            return new SpState { Product = product };
        }

        public static SpState GetSmartPreviewProduct()
        {
            // The Guid is kept in a variable and converted to a string for the product id.
            var productId = Guid.NewGuid();
            var product = new Product(productId.ToString(), "SmartPreviewProduct");

            // Product features single surface
            var surface = new Surface(500f, 500f);
            product.Surfaces.Add(surface);

            // Make 2 mask regions
            var path1 = new VectorPath();

            // The first mask is a quadratic curve from (20, 40) with its control point at (20,
            // 375), ending at (775, 40).
            path1.MoveTo(20f, 40f);
            path1.QuadraticTo(20f, 375f, 775f, 40f);
            var path2 = new VectorPath();

            // The second mask is the first one moved by 10 on both axes, matching the larger 30
            // unit inset of the second container.
            path2.MoveTo(30f, 50f);
            path2.QuadraticTo(30f, 385f, 785f, 50f);

            // Add containers into bottom mockup
            surface.Mockup.DownContainers.Add
                (
                 new MockupContainer(new BaseItem[]
                                         {
                                                 new RectangleItem()
                                                     {
                                                         // Subtracting the inset from both sides gives 500 -
                                                         // 20 - 20 = 460, so the rectangle and smart object
                                                         // area both sit 20 units inside the 500 unit
                                                         // surface.
                                                         SourceRectangle =
                                                             new RectangleF(20, 20, 500 - 20 - 20, 500 - 20 - 20)
                                                     },
                                                 new SmartItem
                                                     {
                                                         SourceDpi = 200,
                                                         SmartObjectDpi = 300,
                                                         SmartObjectRectangle =
                                                             new Rectangle(20, 20, 500 - 20 - 20,
                                                                           500 - 20 - 20),
                                                         SmartObjectStorageId = "test1.tiff",
                                                         WarpControlPoints = null,
                                                         ProjectiveTransform = new Matrix(),
                                                         VectorMask = new[] { path1 }
                                                     } 
                                         }) { NoPrint = true, Size = new SizeF(1000, 1000) });

            // The second down container differs from the first in every smart item setting: 30
            // unit inset, doubled DPI values, warp control points instead of a projective
            // transform, and the shifted mask.
            surface.Mockup.DownContainers.Add
                (
                 new MockupContainer(new BaseItem[]
                                         {
                                                 new RectangleItem()
                                                     {
                                                         // 500 - 30 - 30 = 440, keeping this rectangle 30
                                                         // units in from each edge.
                                                         SourceRectangle =
                                                             new RectangleF(30, 30, 500 - 30 - 30, 500 - 30 - 30)
                                                     },
                                                 new SmartItem
                                                     {
                                                         SourceDpi = 400,
                                                         SmartObjectDpi = 600,
                                                         SmartObjectRectangle =
                                                             new Rectangle(30, 30, 500 - 30 - 30,
                                                                           500 - 30 - 30),
                                                         SmartObjectStorageId = "test2.tiff",
                                                         WarpControlPoints = new[]
                                                                                 {
                                                                                         new PointF(20f, 20f),
                                                                                         new PointF(200, 200f)
                                                                                 },
                                                         ProjectiveTransform = null,
                                                         VectorMask = new[] { path2 }
                                                     } 
                                         }) { NoShow = true });

            // Add test print area item
            var printArea = new PrintArea(RectangleF.FromLTRB(0, 0, 500, 500));

            // The print area spans the whole 500 by 500 surface.
            surface.PrintAreas.Add(printArea);

            // Add some test text
            printArea.Containers.Add(new PrintAreaContainer(new BaseItem[] { new BoundedTextItem
            {
                // The text rectangle takes the print area's full 500 by 500 size.
                TextRectangle = new RectangleF(0, 0, printArea.Bounds.Width, printArea.Bounds.Height),
                Text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua",
                Font = { PostScriptName = "ArialMT", Size = 45 }
            } }));

            // Only Product is set on the returned state.
            return new SpState { Product = product };
        }

        public static SpState GetCheckListsProduct()
        {
            // The product starts from CreateSingleItemProduct with one 200 unit image, and the
            // code below reaches its surface and print area through First, which throws if either
            // collection is empty.
            var product = CreateSingleItemProduct(
                 new ImageItem(new FileInfo(Path.Combine(TestResourcesPath, "test1.jpg")), new PointF(), 200f));
            // Unlike the other builders, this id is fixed, so every call returns a product with
            // the same id.
            product.Product.Id = Guid.Parse("88888888-4444-4444-4444-cccccccccccc").ToString();
            var surface = product.Product.Surfaces.First();
            var printArea = surface.PrintAreas.First();
            // The two safety lines differ in name and colour, and their last two numeric arguments
            // are swapped.
            printArea.SafetyLines.AddRange(new[]
                {
                    new SafetyLine("bleed", 0, RgbColor.Lime, RgbColor.Transparent, 5, 1, 5, 20),
                    new SafetyLine("new", 0, RgbColor.Coral, RgbColor.Transparent, 5, 1, 20, 5),
                });

            // Inserting at index 0 puts the background container before every container the print
            // area already has.
            printArea.Containers.Insert(0, new PrintAreaContainer(new ImageItem[]
                {
                    new ImageItem
                    {
                        // The rectangle is inset 20 units on each side, so its width and height
                        // are the surface size minus 40.
                        SourceRectangle = new RectangleF(20, 20, surface.Width - 40, surface.Height - 40),
                        FillColor = RgbColor.WhiteSmoke
                    }
                }, true) { Name = Utils.BgContainerName });

            // The whole SpState from CreateSingleItemProduct is returned, with the changes above
            // applied to its Product.
            return product;
        }
    }
}
