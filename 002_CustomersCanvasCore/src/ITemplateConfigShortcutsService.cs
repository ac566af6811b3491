/*
 * Declares two getters: one returns a string, the other bytes.
 */
namespace CustomersCanvas.Core
{
	public interface ITemplateConfigShortcutsService
	{
		string Get();
		byte[] GetBytes();
	}
}
