/*
 * Per-item permission flags serialized to JSON, each nullable so that an absent key stays null.
 * Toolbar button visibility sits in a nested ItemToolbarPermissions object, alongside the
 * ShowDeleteButton and ShowEditButton flags held here.
 */
using Newtonsoft.Json;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration.ItemConfig
{
	public class ItemPermissionsConfig
	{
		[JsonProperty("allowZOrderChange")]
		public bool? AllowZOrderChange;

		[JsonProperty("allowOpacityChange")]
		public bool? AllowOpacityChange;

		[JsonProperty("showDeleteButton")]
		public bool? ShowDeleteButton;

		[JsonProperty("showEditButton")]
		public bool? ShowEditButton;

		[JsonProperty("allowRemoveOnLayoutChange")]
		public bool? AllowRemoveOnLayoutChange;

		[JsonProperty("itemToolbarPermissions")]
		public ItemToolbarPermissions ItemToolbarPermissions;
	}
}
