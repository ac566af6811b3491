using System;
using System.Drawing;
using System.IO;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using ZXing;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code
{
	/// <summary>
	/// Provides product states for unit tests.
	/// </summary>
	public static partial class TestStates
	{
		/// <summary>
		/// Provides a product with single one-layered image item.
		/// </summary>
		/// <param name="productName">Sets product name.</param>
		/// <param name="filePath">Sets file path to the image.</param>
		/// <param name="imageSize">Sets image size.</param>
		/// <returns>The product instance.</returns>
		/// <seealso cref="CustomersCanvas.Core.Model.Product"/>
		/// <seealso cref="ImageItem"/>
		public static CustomersCanvas.Core.Model.Product CreateProductWithImageItem(string productName, string filePath, Size imageSize)
		{
			var item = new ImageItem(
				new FileInfo(filePath),
				new PointF(),
				imageSize.Width,
				imageSize.Height);
			var product = new CustomersCanvas.Core.Model.Product(Guid.NewGuid().ToString(), productName)
			{
				Surfaces =
				{
					new Surface(imageSize.Width, imageSize.Height)
					{
						PrintAreas =
						{
							new PrintArea
							{
								Bounds = new RectangleF(0, 0, imageSize.Width, imageSize.Height),
								Containers =
								{
									new PrintAreaContainer(new[] {item}) { Name = Utils.MainContainerName }
								}
							}
						}
					}
				}
			};
			return product;
		}

		/// <summary>
		/// Provides a test basic product.
		/// </summary>
		/// <returns>The product instance.</returns>
		/// <remarks>The product contains several basic items (text item, image item, qrcode item, placeholders).</remarks>
		public static CustomersCanvas.Core.Model.Product GetStateProduct()
		{
			string imagePath = Configuration.FileCache.AddFile(Path.Combine(TestResourcesPath, @"test1.jpg"), false);
			string qrCodePath = Configuration.FileCache.AddFile(Path.Combine(TestResourcesPath, @"testQrCode.jpg"), false);
			var items = new Item[]
			{
				new BoundedTextItem
				{
					TextRectangle = new RectangleF(10, 10, 380, 280),
					Text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit",
					Font = { PostScriptName = "ArialMT", Size = 45 },
					Name = "Text"
				},
				new ImageItem(imagePath, new PointF(410, 10), null, 280) { Name = "Image" },
				new BarcodeItem(BarcodeFormat.QR_CODE, "http://testurl.com", qrCodePath)
				{
					SourceRectangle = new RectangleF(650, 10, 120, 120),
					Name = "QrCode"
				},
				new PlaceholderItem
				{
					Name = "Placeholder",
					Content = new ImageItem(imagePath, new PointF(410, 310), null, 280),
					SourcePath = Utils.CreateRectanglePath(410, 310, 380, 280)
				},
				new PlaceholderItem
				{
					Name = "Empty placeholder",
					SourcePath = Utils.CreateRectanglePath(10, 310, 200, 200),
				},
			};
			var product = new CustomersCanvas.Core.Model.Product(Guid.NewGuid().ToString(), "Permissions")
			{
				Surfaces =
				{
					new Surface(800, 600)
					{
						PrintAreas =
						{
							new PrintArea
							{
								Bounds = new RectangleF(0, 0, 800, 600),
								Containers =
								{
									new PrintAreaContainer(items) { Name = Utils.MainContainerName }
								}
							}
						}
					}
				}
			};
			return product;
		}

		/// <summary>
		/// Provides a basic product with "Permissions" group.
		/// </summary>
		/// <param name="value">The value to pass from exposed tools to items.</param>
		/// <returns>The product state.</returns>
		/// <remarks>Items in "Permissions" group contains various combinations of group permissions.</remarks>
		public static SpState GetPermissionsProduct(object value = null)
		{
			const int width = 800;
			const int height = 600;
			var product = new CustomersCanvas.Core.Model.Product(Guid.NewGuid().ToString(), "Permissions")
			{
				Surfaces =
				{
					new Surface(width, height)
					{
						PrintAreas =
						{
							new PrintArea
							{
								Bounds = new RectangleF(0, 0, width, height),
								Containers =
								{
									new PrintAreaContainer(GetItemsForPermissionsProduct(width, height, value)) { Name = Utils.MainContainerName }
								}
							}
						}
					}
				}
			};
 
			var state = new SpState { Product = product };
			return state;
		}
	}
}
