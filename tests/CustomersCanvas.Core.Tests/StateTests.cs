using System.Drawing;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Serialization.Json;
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
            var readText = (BoundedTextItem) read.Product.Surfaces[0].PrintAreas[0].Containers[0].Items[1];
            Assert.Equal("Hello", readText.Text);
            Assert.Equal(new RgbColor(200, 10, 10), readText.Color);
            Assert.Equal(json, serializer.Serialize(read));
        }

        public static State Make()
        {
            var text = new BoundedTextItem("Hello", new RectangleF(10, 20, 300, 40), "ArialMT", 14) { Name = "Title", Color = new RgbColor(200, 10, 10) };
            var shape = new RectangleItem { SourceRectangle = new RectangleF(5, 5, 50, 60), Name = "Box", FillColor = new CmykColor(10, 20, 30, 40) };
            var main = new PrintAreaContainer(new BaseItem[] { shape, text }) { Name = Utils.MainContainerName };
            var surface = new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main }) });
            return new State
            {
                Product = new Product(null, "Card", new Collection<Surface> { surface }),
                RenderingConfig = RenderingConfig.GetDefault()
            };
        }
    }
}
