/*
 * Round-trip tests for StateSerializer and ProductJsonConverter, built on a sample state from
 * Make. The sample has one surface with one print area, and its main container holds a CMYK
 * rectangle, an RGB bounded text and an image placeholder. Each test serializes, may edit the
 * JSON, deserializes and reads items back by index, so every test relies on Make's order of shape,
 * text, placeholder. Two tests rewrite the rectangle's JSON. One checks that input tagged with an
 * older version is upgraded. The other checks that the same key at the current version is ignored.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CustomersCanvas.Core.Tests
{
    public class StateTests
    {
        [Fact]
        public void StateRoundTripsThroughTheStateSerializer()
        {
            var serializer = Program.Container.Resolve<StateSerializer>();
            var state = Make();

            var json = serializer.Serialize(state);
            var read = serializer.Deserialize<State>(json);

            Assert.Equal(state.Product, read.Product);
            // Items[1] and Items[2] are Make's text and placeholder. Casting them back to their
            // concrete types also checks that each item's type survived.
            var readText = (BoundedTextItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[1];
            Assert.Equal("Hello", readText.Text);
            Assert.Equal(new RgbColor(200, 10, 10), readText.Color);
            var readPhoto = (PlaceholderItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[2];
            Assert.Equal(state.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[2], readPhoto);
            Assert.IsType<ImageItem>(readPhoto.Content);
        }

        [Fact]
        public void ProductRoundTripsThroughTheProductConverterAlone()
        {
            // The container supplies a factory delegate for ProductJsonConverter, called here with
            // null. The same converter instance is passed to both SerializeObject and
            // DeserializeObject.
            var converter = Program.Container.Resolve<ProductJsonConverter.Factory>()(null);
            var product = Make().Product;

            var read = JsonConvert.DeserializeObject<Product>(JsonConvert.SerializeObject(product, converter), converter);

            Assert.Equal(product, read);
        }

        [Fact]
        public void CurvedTextWithoutAPathRoundTrips()
        {
            var serializer = Program.Container.Resolve<StateSerializer>();
            var state = Make();
            // Appended as Items[3] with a null path. After the round trip its TextPath must exist
            // and be empty.
            state.Product.Surfaces[0].PrintAreas[0].Containers[0].Items.Add(new CurvedTextItem("Round", null, "ArialMT", 14) { Name = "Curve" });

            var read = serializer.Deserialize<State>(serializer.Serialize(state));

            var readCurve = (CurvedTextItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[3];
            Assert.Equal("Round", readCurve.Text);
            Assert.True(readCurve.TextPath.IsEmpty);
        }

        [Fact]
        public void ShapeOfAnOlderVersionIsUpgradedWhenRead()
        {
            var serializer = Program.Container.Resolve<StateSerializer>();
            var json = JObject.Parse(serializer.Serialize(Make()));
            // The path follows the serializer's property names: Product is capitalised at the top
            // level, and names inside the product are camel case.
            var shape = (JObject) json.SelectToken("Product.surfaces[0].printAreas[0].containers[0].items[0]");
            // The old version tag, shapePermissions renamed to rectanglePermissions with
            // fill-colour changes forbidden, and the colour as an rgb() string imitate older JSON.
            // Reading it must carry both values into ShapePermissions and FillColor.
            shape["version"] = "3.1.4";
            shape["rectanglePermissions"] = shape["shapePermissions"];
            shape["rectanglePermissions"]["allowChangeFillColor"] = false;
            shape.Remove("shapePermissions");
            shape["fillColor"] = "rgb(10,20,30)";

            var read = serializer.Deserialize<State>(json.ToString());

            var readShape = (RectangleItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[0];
            Assert.False(readShape.ShapePermissions.AllowChangeFillColor);
            Assert.Equal(new RgbColor(10, 20, 30), readShape.FillColor);
        }

        [Fact]
        public void ShapeOfTheCurrentVersionIsNotUpgraded()
        {
            var serializer = Program.Container.Resolve<StateSerializer>();
            var json = JObject.Parse(serializer.Serialize(Make()));
            var shape = (JObject) json.SelectToken("Product.surfaces[0].printAreas[0].containers[0].items[0]");
            // The shape keeps the current version, so rectanglePermissions is ignored and
            // AllowChangeFillColor stays true.
            shape["rectanglePermissions"] = JObject.FromObject(new { allowChangeFillColor = false });

            var read = serializer.Deserialize<State>(json.ToString());

            var readShape = (RectangleItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[0];
            Assert.True(readShape.ShapePermissions.AllowChangeFillColor);
        }

        public static State Make()
        {
            var text = new BoundedTextItem("Hello", new RectangleF(10, 20, 300, 40), "ArialMT", 14) { Name = "Title", Color = new RgbColor(200, 10, 10) };
            var shape = new RectangleItem { SourceRectangle = new RectangleF(5, 5, 50, 60), Name = "Box", FillColor = new CmykColor(10, 20, 30, 40) };
            string photo;
            using (var bitmap = new System.Drawing.Bitmap(4, 3))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before the file cache copies
                // it. The returned id becomes the image source.
                stream.Position = 0;
                photo = Configuration.FileCache.AddFile("png", stream, true);
            }
            // The placeholder's path and its image content share one rectangle: corner (5, 70), 40
            // wide, 30 high.
            var placeholder = new PlaceholderItem { Name = "Photo", SourcePath = Utils.CreateRectanglePath(new RectangleF(5, 70, 40, 30)), Content = new ImageItem(photo, new PointF(5, 70), 40, 30) };
            // Only the container named Utils.MainContainerName is created, which is why the tests
            // index Containers[0].
            var main = new PrintAreaContainer(new BaseItem[] { shape, text, placeholder }) { Name = Utils.MainContainerName };
            var surface = new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main }) });
            return new State
            {
                Product = new Product(null, "Card", new Collection<Surface> { surface }),
                RenderingConfig = RenderingConfig.GetDefault()
            };
        }
    }
}
