/*
 * Builds in-memory product models for rendering tests. GetRenderingProduct registers image files
 * with FileCache and assembles two surfaces with print areas, safety lines, spine and folding-line
 * items and mockup containers, including a placeholder item. The other two methods each build a
 * product around one image item. FileCache.AddFile must run before each ImageItem is built,
 * because the returned id is what the item references.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core;
using static CustomersCanvas.Core.Convert.SurfaceTemplate;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Path = System.IO.Path;
using Color = Aurigma.GraphicsMill.Color;
using Pen = CustomersCanvas.Core.Convert.SurfaceTemplate.Pen;
using Unit = System.Web.UI.WebControls.Unit;

namespace SimplePolygraphy.Code
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public static partial class TestStates
    {
        public static Product GetRenderingProduct()
        {
            // This 400x600 area covers the left half of the 800x600 surface, and its beige
            // rectangle fills the top 380x280 of it with a 10-unit inset.
            var printArea1 = new PrintArea{Bounds = new RectangleF(0, 0, 400, 600)};
            printArea1.Containers.Add(new PrintAreaContainer{Name = Utils.MainContainerName, Items =
            {
                new RectangleItem{SourceRectangle = new RectangleF(10, 10, 380, 280), FillColor = Color.FromGdiPlusColor(System.Drawing.Color.Beige)}
            }});

            printArea1.SafetyLines.Add(new SafetyLine("safety", 4, RgbColor.Lime, RgbColor.Transparent, 5, 1));
            

            // This area sits in the lower-right quarter of the surface, from (400,300) to
            // (800,600), so it does not overlap printArea1's left half.
            var printArea2 = new PrintArea{Bounds = new RectangleF(400, 300, 400, 300)};
            printArea2.Containers.Add(new PrintAreaContainer { Name = Utils.MainContainerName, Items =
            {
                new RectangleItem { SourceRectangle = new RectangleF(10, 10, 380, 280), FillColor = Color.FromGdiPlusColor(System.Drawing.Color.Coral) }
            }});

        
            // These two safety lines take two extra numeric arguments that the SafetyLine on
            // printArea1 does not.
            printArea2.SafetyLines.Add(new SafetyLine("test_bleed", 0, RgbColor.Lime, RgbColor.Transparent, 5, 1, 20, 50));
            printArea2.SafetyLines.Add(new SafetyLine("safety", 0, RgbColor.Blue, RgbColor.Transparent, 5, 1, 25, 55));
           

            const float surfaceWidth = 800;
            const float surfaceHeight = 600;
            var surface = new Surface(surfaceWidth, surfaceHeight, null, null);
            surface.PrintAreas.Add(printArea1);
            surface.PrintAreas.Add(printArea2);
            // Fixed ids make both surfaces keep the same identity on every call, so results from
            // separate runs refer to the same surfaces.
            surface.Id = new Guid("00000000-0000-0000-0000-000000000001").ToString();

            // AddFile returns the cache id that the ImageItem below references, so this call has
            // to come before the item is built.
            string fileId = FileCache.AddFile(Path.Combine(TestResourcesPath, @"round.psd"), false);
            surface.Mockup.UpContainers.Add(new MockupContainer(
                new Collection<Item>
                {
                    new ImageItem(fileId, new PointF(0,0), surfaceWidth)
                }) { Name = Utils.MockupContainerName });

            var foldingLine = new FoldingLine() { Bleed = 2, Margin = Unit.Percentage(40)};
            var spine = new Spine() {Bleed = 5, FillColor = RgbColor.Red, IsVertical = false, Width = 10, Margin = Unit.Percentage(30),
                Pen = new Pen{Width = 3, DashStep = 10, Color = RgbColor.Blue, AltColor = RgbColor.Yellow}};
            // Both generators size their output from the full 800x600 surface. The spine gives a
            // sequence and the folding line a single item, which is wrapped in an array so the two
            // can go into one container.
            var itemsSpine = spine.CreateItems(surface.Size);
            var itemsFolding = foldingLine.CreateItem(surface.Size);
            var items = itemsSpine.Concat(new[] {itemsFolding});
            surface.Mockup.UpContainers.Add(new MockupContainer(items) { Name = Utils.SpineAndFoldingContainerName });

            fileId = FileCache.AddFile(Path.Combine(TestResourcesPath, @"test1.jpg"), false);
            var imageItem = new ImageItem(fileId, new PointF(), 300);

            // The image is 300 wide at the origin. Its transformed rectangle is then re-centred on
            // (300,200), and that rectangle becomes the image's own source path.
            var rect = imageItem.GetTransformedRectangle();
            rect.CenterX = 300;
            rect.CenterY = 200;

            imageItem.SourcePath = Utils.CreateRectanglePath(rect.ToRectangleF());
            // rect is changed in place. The image path must be built before this step, because
            // ToRectangleF takes a copy of the 300-wide rectangle. The placeholder path made next
            // is 50 units narrower and shorter than its content's path.
            rect.Width -= 50;
            rect.Height -= 50;
            var myImage = new PlaceholderItem()
            {
                Content = imageItem,
                SourcePath = Utils.CreateRectanglePath(rect.ToRectangleF())
            };


            // This 600x400 area is centred on the 800x600 surface, with a 100-unit margin on every
            // side.
            var printArea3 = new PrintArea { Bounds = new RectangleF(100, 100, 600, 400) };

            // The background container is added before the main one, and its crimson rectangle has
            // the same 600x400 size as the print area.
            printArea3.Containers.Add(new PrintAreaContainer { Name = Utils.BgContainerName, Items =
            {
                new RectangleItem { SourceRectangle = new RectangleF(0, 0, 600, 400), FillColor = RgbColor.Crimson }
            }});

            printArea3.Containers.Add(new PrintAreaContainer { Name = Utils.MainContainerName, Items = { myImage } });

            printArea3.SafetyLines.Add(new SafetyLine("safety", 4, RgbColor.Orange, RgbColor.Transparent, 5, 1));

            var surface2 = new Surface(800, 600, null, null);
            surface2.PrintAreas.Add(printArea3);
            surface2.Id = new Guid("00000000-0000-0000-0000-000000000002").ToString();

            fileId = FileCache.AddFile(Path.Combine(TestResourcesPath, @"tshirt.jpg"), false);
            
            // Exactly two preview mockups are created, because the code below fills them by index
            // [0] and [1].
            surface2.PreviewMockups = new List<SurfaceMockup>(2);
            surface2.PreviewMockups.Add(new SurfaceMockup(null, null));
            surface2.PreviewMockups.Add(new SurfaceMockup(null, null));
            // The white shirt image sits in the main mockup's down containers with NoPrint set.
            // The green and pink images in the preview mockups use NoShow instead.
            surface2.Mockup.DownContainers.Add(new MockupContainer(new Collection<Item> {new ImageItem(fileId, new PointF(0, 0), surfaceWidth){Name = "White"}}) 
                { Name = Utils.MockupContainerName, NoPrint = true});
                     
            fileId = FileCache.AddFile(Path.Combine(TestResourcesPath, @"tshirt_green.jpg"), false);
            surface2.PreviewMockups[0].DownContainers.Add(new MockupContainer(
                new Collection<Item> { new ImageItem(fileId, new PointF(0, 0), surfaceWidth){Name = "Green"} }) 
                { Name = Utils.MockupContainerName, NoShow = true });

            surface2.PreviewMockups[0].DownContainers.Add(new MockupContainer(
                new RectangleItem[] { new RectangleItem { SourceRectangle = new RectangleF(10, 10, 200, 300) } })
                { Name = Utils.MockupContainerName, NoPrint = true });

            fileId = FileCache.AddFile(Path.Combine(TestResourcesPath, @"tshirt_pink.jpg"), false);
            surface2.PreviewMockups[1].DownContainers.Add(new MockupContainer(
                new Collection<Item> { new ImageItem(fileId, new PointF(0, 0), surfaceWidth) { Name = "Pink" } }) { Name = Utils.MockupContainerName, NoShow = true });
            surface2.PreviewMockups[1].DownContainers.Add(new MockupContainer(
                new RectangleItem[] { new RectangleItem { SourceRectangle = new RectangleF(10, 10, 200, 300) } })
                { Name = Utils.MockupContainerName, NoPrint = true });

            // The main mockup gets one NoPrint rectangle at (10,10) in its down containers and one
            // at (300,10) in its up containers.
            surface2.Mockup.DownContainers.Add(new MockupContainer(
                new RectangleItem[] { new RectangleItem { SourceRectangle = new RectangleF(10, 10, 200, 300) } })
                { Name = Utils.MockupContainerName, NoPrint = true });

            surface2.Mockup.UpContainers.Add(new MockupContainer(
                new RectangleItem[] { new RectangleItem { SourceRectangle = new RectangleF(300, 10, 200, 300) } })
                { Name = Utils.MockupContainerName, NoPrint = true });


            // Surfaces are added in order, so surface (print areas 1 and 2) comes first and
            // surface2 comes second.
            var product = new Product(Guid.Empty.ToString(), "Rendering");
            product.Surfaces.Add(surface);
            product.Surfaces.Add(surface2);
            return product;
        }

        public static Product GetProductWithMissingImage()
        {
            const int width = 100;
            const int height = 100;
            // The id "missing_img_id" is never registered through FileCache here, so the item
            // refers to a source with no file added in this method.
            var item = new ImageItem {Source = new ImageItem.ImageSource("missing_img_id", 100, 100)};
            var product = new Product(Guid.NewGuid().ToString(), "Permissions");
            // The single 100x100 surface holds one print area with the same bounds, and that area
            // holds the item in its main container.
            product.Surfaces.Add(new Surface(width, height, null, null)
            {
                PrintAreas =
                {
                    new PrintArea {Bounds = new RectangleF(0, 0, width, height), Containers = { new PrintAreaContainer(new[] {item}, false) { Name = Utils.MainContainerName } }}
                }
            });
            return product;
        }

        public static Product GetProductWithExifImage()
        {
            // The path points to ExifRotated.jpeg under TestResourcesPath/TestSourceImages/test,
            // and the product is built at a size of 200x200.
            return CreateProductWithImageItem("ProductWithExifImage", Path.Combine(TestResourcesPath, "TestSourceImages", "test", "ExifRotated.jpeg"), new Size(200, 200));
        }
       
    }
}
