/*
 * A plain data holder of eleven public string fields and a Styles string array, with no behaviour,
 * defaults or change notification.
 */
namespace CustomersCanvas.Core.ProductModel.Items
{
	public class ThemeBinding
	{
		public string Text;

		public string Stroke;

		public string Shadow;

		public string Img;

		public string Border;

		public string Fill;

		public string TextFill;

		public string Line;

		public string Altline;

		public string Horizontal;

		public string Vertical;

		public string[] Styles;
	}
}
