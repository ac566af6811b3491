/*
 * A print-area container for spot-color rendering that keeps a preview color and adds it to the
 * byte signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using CustomersCanvas.Core.ProductModel;
using Newtonsoft.Json.Linq;
using CustomersCanvas.Core.Serialization.Json;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;
using Aurigma.GraphicsMill;

namespace CustomersCanvas.Core.Model
{
	public class SpotColorContainer : PrintAreaContainer
	{
		public RgbColor PreviewColor;

		public SpotColorContainer()
		{
			RenderingType = RenderingType.SpotColor;
		}

		internal override byte[] GetBytes()
		{
			var l = new List<byte>(base.GetBytes());
			// Appends four bytes of the preview color as an integer, so the signature is the base
			// bytes plus four.
			return l.Concat(BitConverter.GetBytes(PreviewColor.ToInt32())).ToArray();
		}
	}
}
