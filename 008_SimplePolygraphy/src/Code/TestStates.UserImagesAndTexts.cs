/*
 * Builds in-memory test products for the design editor: one with images and placeholders that
 * differ in their user-image and stub flags, one with separate background and foreground
 * containers, and one with each kind of text item set to vertical. Each method fills one or more
 * PrintAreaContainers with items, then nests them as Product, Surface, PrintArea and Containers.
 * The methods share no state. The only outside effect is that GetUserImagesProduct registers image
 * files with the configured FileCache. GetUserImagesProduct returns the bare Product, while the
 * other two wrap theirs in an SpState.
 */
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.FileCache;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System;
using System.Drawing;
using System.IO;
using PointF = System.Drawing.PointF;
using Utils = CustomersCanvas.Core.Utils;
using Path = System.IO.Path;

namespace SimplePolygraphy.Code
{
    public static partial class TestStates
    {
        public static Product GetUserImagesProduct()
        {
            int surWidth = 800;
            int surHeight = 600;

            // Every ImageItem below is built from the value AddFile returns for a file under
            // TestResourcesPath, so all four images pass through this cache.
            FileCache fileCache = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache;

            //add container
            PrintAreaContainer mainContainer = new PrintAreaContainer();
            mainContainer.Name = Utils.MainContainerName;

            //add image
            ImageItem img1 = new ImageItem(fileCache.AddFile(Path.Combine(TestResourcesPath, "test1.jpg")), new PointF(10, 10), 200)
            {
                // The name mirrors the flag set below: image.userImage has IsUserImage true and
                // image.notUserImage has it false.
                Name = "image.userImage",
                IsUserImage = true,
            };
            mainContainer.Items.Add(img1);
            // Placed 100 units to the right of img1 at the same height and size, with the flag
            // reversed.
            ImageItem img2 = new ImageItem(fileCache.AddFile(Path.Combine(TestResourcesPath, "test2.png")), new PointF(110, 10), 200)
            {
                Name = "image.notUserImage",
                IsUserImage = false
            };
            mainContainer.Items.Add(img2);

            //add empty placeholder
            var placeholder = new PlaceholderItem()
            {
                SourceRectangle = new RectangleF(210, 10, 200, 200),
                Name = "emptyPlaceholder"
            };
            // An empty placeholder: it has only a 200 by 200 SourceRectangle at (210, 10) and no
            // Content.
            mainContainer.Items.Add(placeholder);

            // This image is never added to the container directly; it appears only as the content
            // of stubPlaceholder.
            ImageItem imgForStub = new ImageItem(fileCache.AddFile(Path.Combine(TestResourcesPath, "stub.tiff")), new PointF(10, 200), 200);

            // SourceRectangle is copied from the image's transformed rectangle, so the placeholder
            // bounds match its content; IsStubContent marks that content as a stub.
            var stubPlaceholder = new PlaceholderItem()
            {
                Content = imgForStub,
                SourceRectangle = imgForStub.GetTransformedRectangle().ToRectangleF(),
                IsStubContent = true,
                Name = "stubPlaceholder"
            };

            mainContainer.Items.Add(stubPlaceholder);

            // A user image with no Name, held only through uiPlaceholder1, which unlike
            // stubPlaceholder leaves IsStubContent unset.
            ImageItem uiImg1 = new ImageItem(fileCache.AddFile(Path.Combine(TestResourcesPath, "testQrCode.jpg")), new PointF(110, 200), 200)
            {
                IsUserImage = true,
            };

            PlaceholderItem uiPlaceholder1 = new PlaceholderItem()
            {
                Content = uiImg1,
                SourceRectangle = uiImg1.GetTransformedRectangle().ToRectangleF(),
                Name = "userImagePlaceholder"
            };
            mainContainer.Items.Add(uiPlaceholder1);

            var userImagesProduct = new Product(null, "UserImages", null)
            {
                Surfaces =
                {
                    new Surface(surWidth, surHeight, null, null)
                    {
                        PrintAreas =
                        {
                            new PrintArea()
                            {
                                // The print area covers the whole 800 by 600 surface, so every
                                // item above sits inside it.
                                Bounds = new RectangleF(0, 0, surWidth, surHeight),
                                Containers = { mainContainer }
                            }
                        }
                    }
                }
            };
            return userImagesProduct;
        }

        public static SpState GetForegroundContainerProduct()
        {
            // Makes a 150 by 100 rectangle item from the given centre with zero angle, so
            // ToRectangleF yields an axis-aligned rectangle, then sets its fill and name.
            Func<float, float, Aurigma.GraphicsMill.Color, string, RectangleItem> quick = (centerX, centerY, color, name) =>
            {
                var item = new RectangleItem()
                {
                    SourceRectangle = (new RotatedRectangleF(centerX, centerY, 150, 100, 0)).ToRectangleF()
                };
                item.FillColor = color;
                item.Name = name;
                return item;
            };

            var bgContainer = new PrintAreaContainer();
            bgContainer.Name = Utils.MainContainerName;

            // The centres (166.67, 100), (250, 150) and (333.33, 200) sit at one third, one half
            // and two thirds of the 500 by 300 surface, so neighbouring rectangles overlap
            // diagonally.
            bgContainer.Items.Add(quick(333.33333f, 200f, RgbColor.LightSeaGreen, "Rectangle3"));
            bgContainer.Items.Add(quick(250f, 150f, RgbColor.Beige, "Rectangle2"));

            var fgContainer = new PrintAreaContainer();
            // Rectangle1 is the only item in the foreground container, which is listed after
            // bgContainer in Containers below.
            fgContainer.Name = Utils.FgContainerName;
            fgContainer.Items.Add(quick(166.66667f, 100, RgbColor.AliceBlue, "Rectangle1"));

            var product = new Product(null, "Foreground", null)
            {
                Surfaces =
                {
                    new Surface(500, 300, null, null)
                    {
                        PrintAreas =
                        {
                            new PrintArea()
                            {
                                Bounds = new RectangleF(0, 0, 500, 300),
                                Containers = { bgContainer, fgContainer }
                            }
                        }
                    }
                }
            };

            // Only Product is set on the returned SpState.
            return new SpState() { Product = product };
        }

        public static SpState GetVerticalTextsProduct()
        {
            PrintAreaContainer mainContainer = new PrintAreaContainer();
            mainContainer.Name = Utils.MainContainerName;

            // Positioned by its baseline point rather than a rectangle; the text contains a line
            // break and is stretched, rotated by -10 degrees and centred.
            mainContainer.Items.Add(new PlainTextItem()
            {
                Text = "Lorem ipsum dolor\n sit amet",
                BaselineLocation = new PointF(100, 400),
                Font = { PostScriptName = "ArialMT", Size = 30 },
                VerticalScale = 1.5f,
                HorizontalScale = 0.9f,
                Transform = { Angle = -10 },
                IsVertical = true,
                Alignment = TextAlignment.Center,
                Name = "plainText"
            });

            // The tall, narrow 100 by 500 text rectangle suits a vertical run of text.
            mainContainer.Items.Add(new BoundedTextItem()
            {
                Text = "Lorem ipsum dolor sit amet",
                TextRectangle = new RectangleF(300, 100, 100, 500),
                Font = { PostScriptName = "ArialMT", Size = 45 },
                VerticalScale = 0.8f,
                HorizontalScale = 1.2f,
                Transform = { Angle = 20 },
                IsVertical = true,
                Name = "boundedText"
            });

            // Unlike the two items above, no scale or angle is set, only right alignment and a
            // line break.
            mainContainer.Items.Add(new AutoScaledTextItem()
            {
                Text = "Lorem ip\nsum",
                TextRectangle = new RectangleF(550, 100, 400, 300),
                Font = { PostScriptName = "ArialMT", Size = 45 },
                IsVertical = true,
                Alignment = TextAlignment.Right,
                Name = "autoScaledText"
            });

            // A closed pentagon: the last LineTo returns to the MoveTo point, leaving five
            // distinct vertices.
            var p = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path();
            p.MoveTo(261.326f, 240.005f);
            p.LineTo(114.476f, 277.984f);
            p.LineTo(32.977f, 150.058f);
            p.LineTo(129.457f, 33.016f);
            p.LineTo(270.583f, 88.606f);
            p.LineTo(261.326f, 240.005f);

            // The path spans roughly 33 to 271 on x and 33 to 278 on y; the 500 translation moves
            // it to about 533 to 778, inside the 1000 by 1000 surface.
            mainContainer.Items.Add(new PathBoundedTextItem()
            {
                Text = "Lorem ipsum dolor sit amet",
                BoundingPaths = new[] { p },
                Font = { PostScriptName = "ArialMT", Size = 26 },
                IsVertical = true,
                Transform = { TranslateX = 500, TranslateY = 500 },
                Name = "pathBoundedText"
            });

            // Built through constructors that take the surface, print area and container
            // collections, unlike the initializer style above; the print area covers the full
            // surface.
            var product = new Product(null, "VerticalTextsProduct", new Collection<Surface>
            {
                new Surface(1000, 1000, null, new Collection<PrintArea>
                {
                    new PrintArea(new RectangleF(0, 0, 1000, 1000), new Collection<PrintAreaContainer>{mainContainer}, null, null)
                })
            });

            return new SpState() { Product = product };
        }

    }
}
