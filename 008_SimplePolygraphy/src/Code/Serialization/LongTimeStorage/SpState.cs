/*
 * A State for this editor whose product constructor fills rendering and UI config with defaults,
 * and whose UiConfig re-exposes the base value cast to SpUiConfig.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration;

namespace SimplePolygraphy.Code.Serialization.LongTimeStorage
{
	public class SpState : State
	{
		public SpState()
		{
		}

		public SpState(Product product)
		{
			Product = product;
			RenderingConfig = RenderingConfig.GetDefault();
			UiConfig = SpUiConfig.GetDefault<SpUiConfig>(null);
		}

		public new SpUiConfig UiConfig
		{
			get { return (SpUiConfig) base.UiConfig; }
			set { base.UiConfig = value; }
		}
	}
}
