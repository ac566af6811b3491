/*
 * Adds a rendering type, a translation key and a settable lock to the base container, and builds a
 * byte signature from the rendering type and Name that subclasses extend.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using System.Linq;
using CustomersCanvas.Core.Serialization.Json;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;
using System.Collections;

namespace CustomersCanvas.Core.Model
{
	public class PrintAreaContainer : BaseContainer
	{
		public string Type => this.GetType().Name;

		public RenderingType RenderingType;

		public string TranslationKey { get; set; }

		public PrintAreaContainer(IEnumerable<BaseItem> items = null, bool locked = false) : base(items)
		{
			Locked = locked;
		}

		public PrintAreaContainer() : base(null)
		{
			
		}

		public void SetLocked(bool locked)
		{
			Locked = locked;
		}

		internal virtual byte[] GetBytes()
		{
			var list = new List<byte>();
			// Four bytes of the rendering type's integer value in the platform's byte order come
			// first, then the UTF-8 bytes of Name, so a three-letter ASCII name gives seven bytes.
			return list.Concat(BitConverter.GetBytes((int) RenderingType)).Concat(Encoding.UTF8.GetBytes(Name)).ToArray();
		}
	}
}
