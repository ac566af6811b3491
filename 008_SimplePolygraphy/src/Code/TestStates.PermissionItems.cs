/*
 * Builds a fixed set of twelve sample design items: two lines, a rectangle, an ellipse, a triangle
 * shape, five kinds of text, an image and an image placeholder. Their positions are computed from
 * fractions of the given width and height. The optional value argument selects which single
 * permission setting departs from its default, chosen by the argument's runtime type. Each item
 * receives clones of the permission objects that apply to its kind. Manipulation permissions are
 * attached in a separate pass after the array exists, and only when such an object was passed.
 */
using System.Drawing;
using System.IO;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using System.Collections.Generic;
using Aurigma.GraphicsMill;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using Point = System.Drawing.Point;

namespace SimplePolygraphy.Code {
	public static partial class TestStates {
		/// <summary>
		/// Width and height are ints, so every fraction below uses integer division and truncates;
		/// for example, width 601 gives width / 3 = 200.
		/// </summary>
		private static IEnumerable<Item> GetItemsForPermissionsProduct(
			int width,
			int height,
			object value = null
		) {
			// Defaults used whenever value does not override them; isLocked feeds the Locked flag
			// of every item.
			var isLocked = false;
			var visualization = new VisualizationPermissions();
			var itemp = new ItemPermissions();
			var frontend = new FrontendPermissions(true);
			var shapep = new ShapePermissions();
			var textp = new TextPermissions();
			var imagep = new ImagePermissions();
			var placeholderp = new PlaceholderPermissions();
			var linep = new LinePermissions();
			// Stays null unless passed in, in which case the final loop leaves each item's
			// manipulation permissions untouched.
			ManipulationPermissions manipulationp = null;

			// Only the first branch whose type matches runs, so a single call overrides at most
			// one permission kind; null or a value of any other type leaves every default in
			// place.
			if(value is bool)
				isLocked = (bool)value;
			else if(value is ManipulationPermissions)
				manipulationp = (ManipulationPermissions)value;
			else if(value is VisualizationPermissions)
				visualization = (VisualizationPermissions)value;
			else if(value is ItemPermissions)
				itemp = (ItemPermissions)value;
			else if(value is FrontendPermissions)
				frontend = (FrontendPermissions)value;
			else if(value is ShapePermissions)
				shapep = (ShapePermissions)value;
			else if(value is LinePermissions)
				linep = (LinePermissions)value;
			else if(value is TextPermissions)
				textp = (TextPermissions)value;
			else if(value is ImagePermissions)
				imagep = (ImagePermissions)value;
			else if(value is PlaceholderPermissions)
				placeholderp = (PlaceholderPermissions)value;

			// Path for shape
			Path shapePath = new Path();
			// Triangle outline; with width 600 and height 400 it runs (240,10) to (300,190) to
			// (160,190) and back to (240,10), closing on its start point.
			shapePath.MoveTo(width / 3 + 40, 10f);
			shapePath.LineTo(width / 2, height / 2 - 10);
			shapePath.LineTo(width / 4 + 10, height / 2 - 10);
			shapePath.LineTo(width / 3 + 40, 10f);

			// Path for curved text
			Path textpath = new Path();
			// Straight baseline for the curved text; with width 600 and height 400 it runs from
			// (400,266) to (560,360), where 800 / 3 truncates to 266.
			textpath.MoveTo(2 * width / 3, 2 * height / 3);
			textpath.LineTo(width - 40f, height - 40f);

			// Every item gets its own Clone of each shared permission object rather than the local
			// instance itself, and only the permission kinds that match its type (line, shape,
			// text, image or placeholder).
			var items = new Item[] {
				// Line
				new LineItem() {
					// A horizontal line from the left margin to the middle at half height; the
					// next item is a vertical line at x = 3 from the bottom edge up to half
					// height, under the same name.
					Name = "Line",
					Color = RgbColor.BlueViolet,
					Width = 5,
					SourcePoint0 = new Point(10, height / 2),
					SourcePoint1 = new Point(width / 2, height / 2),
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					LinePermissions = linep.Clone(),
				},
				// Vertical line
				new LineItem() {
					Name = "Line",
					Color = RgbColor.BlueViolet,
					Width = 5,
					SourcePoint0 = new Point(3, height),
					SourcePoint1 = new Point(3, height / 2),
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					LinePermissions = linep.Clone(),
				},
				// Rectangle
				new RectangleItem() {
					Name = "Rectangle",
					SourceRectangle = new RectangleF(10, 10, width / 4 - 20, height / 4 - 20),
					FillColor = RgbColor.Beige,
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					ShapePermissions = shapep.Clone()
				},
				// Ellipse
				new EllipseItem() {
					Name = "Ellipse",
					SourceRectangle = new RectangleF(10, height / 4, width / 4 - 20, height / 4 - 20),
					FillColor = RgbColor.BlueViolet,
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					ShapePermissions = shapep.Clone()
				},
				// Shape
				new ShapeItem() {
					Name = "Shape",
					SourcePath = shapePath,
					FillColor = RgbColor.Coral,
					BorderColor = RgbColor.BlueViolet,
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					ShapePermissions = shapep.Clone()
				},
				// Bounded Text
				new BoundedTextItem() {
					Name = "BoundedText",
					TextRectangle = new RectangleF(10 + width / 2, 10, width / 2 - 20, height / 6 - 20),
					Text = "<p><span>Bounded (rich): Lorem ipsum dolor sit amet, consectetur adipisicing elit</span></p>",
					Font = { PostScriptName = "ArialMT", Size = 24 },
					IsRichText = true,
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					TextPermissions = textp.Clone()
				},
				// PathBounded Text
				new PathBoundedTextItem("", null, null, 10) {
					Name = "RichText",
					BoundingPaths = new[] {
						CustomersCanvas.Core.Utils.CreateRectanglePath(10 + width / 2, height / 6, width / 4 - 20, height / 6 - 20),
						CustomersCanvas.Core.Utils.CreateRectanglePath(3 * width / 4 - 10, height / 6, width / 4 - 20, height / 6 - 20)
					},
					Text = "<p><span>PathBounded (rich): Lorem ipsum dolor sit amet, consectetur adipisicing elit</span></p>",
					Font = { PostScriptName = "ArialMT", Size = 24 },
					IsRichText = true,
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					TextPermissions = textp.Clone()
				},
				// AutoScaled Text
				new AutoScaledTextItem("", new RectangleF(), default(string), 10) {
					Name = "AutoScaledText",
					TextRectangle = new RectangleF(10 + width / 2, height / 3, width / 2 - 20, height / 6 - 20),
					Text = "AutoScaled: Lorem ipsum",
					Font = { PostScriptName = "ArialMT", Size = 24 },
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					TextPermissions = textp.Clone()
				},
				// Single-Line Text
				new PlainTextItem() {
					Name = "PlainText",
					BaselineLocation = new PointF(2 * width / 3, height / 2 + 20),
					Text = "Plain: Lorem ipsum",
					Font = { PostScriptName = "ArialMT", Size = 24 },
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					TextPermissions = textp.Clone(),
				},
				// Curved Text
				new CurvedTextItem() {
					Name = "CurvedText",
					TextPath = textpath,
					Text = "Curved: Lorem ipsum",
					Font = { PostScriptName = "ArialMT", Size = 24 },
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					TextPermissions = textp.Clone(),
				},
				// Image
				new ImageItem(
					new FileInfo(System.IO.Path.Combine(TestResourcesPath, "test1.jpg")),
					new PointF(10f, 10 + height / 2),
					null,
					height / 2 - 20
				) {
					// Like every other item here, Locked follows the bool argument, and the image
					// gets the image-specific permissions in addition to the three common kinds.
					Name = "Image",
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					ImagePermissions = imagep.Clone(),
				},
				// Placeholder
				new PlaceholderItem() {
					Name = "Placeholder",
					Content = new ImageItem(
						new FileInfo(System.IO.Path.Combine(TestResourcesPath, "test1.jpg")),
						new PointF(10 + width / 3 - 20, 10 + height / 2),
						null,
						height / 2 - 20
					) {
						// The content image starts at the same top-left point as the rectangular
						// SourcePath below, (10 + width / 3 - 20, 10 + height / 2), so the picture
						// and its placeholder frame are aligned.
						Name = "Placeholder",
					},
					SourcePath = CustomersCanvas.Core.Utils.CreateRectanglePath(10 + width / 3 - 20, 10 + height / 2, width / 4, height / 2 - 20),
					Locked = isLocked,
					VisualizationPermissions = visualization.Clone(),
					ItemPermissions = itemp.Clone(),
					FrontendPermissions = frontend.Clone(),
					PlaceholderPermissions = placeholderp.Clone(),
				}
			};
			// Applied after construction because no initializer above sets manipulation
			// permissions; the cast turns each Clone result into the property's type, and every
			// item gets a separate clone.
			if(manipulationp != null)
				foreach(var item in items)
					item.ManipulationPermissions = (ManipulationPermissions)manipulationp.Clone();
			// The array is returned directly as the IEnumerable, so callers see the items in the
			// order they were declared, lines first and the placeholder last.
			return items;
		}
	}
}
