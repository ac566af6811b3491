/*
 * A print-area container for texture rendering that keeps a preview texture source and name and
 * adds the source's file name to the byte signature.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using CustomersCanvas.Core.ProductModel;
using Newtonsoft.Json.Linq;
using CustomersCanvas.Core.Serialization.Json;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;

namespace CustomersCanvas.Core.Model
{
	public class TextureContainer : PrintAreaContainer
	{
		public CustomersCanvas.Core.ProductModel.Items.ImageItem.ImageSource PreviewTextureSource;
		public string PreviewTextureName;

		public TextureContainer()
		{
			RenderingType = RenderingType.Texture;
		}

		internal override byte[] GetBytes()
		{
			var l = new List<byte>(base.GetBytes());
			// Dereferences PreviewTextureSource and its FileSource, so both must be set before
			// calling; PreviewTextureName is not part of the signature.
			l.AddRange(Encoding.UTF8.GetBytes(PreviewTextureSource.FileSource.Name));
			return l.ToArray();
		}
	}
}
