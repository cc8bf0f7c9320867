using System.ComponentModel;
using Newtonsoft.Json;

namespace Dornenor.AssetManager.Bindings {
	/// <summary>
	/// The values of an asset file that its property grid shows. Every asset file holds its code;
	/// the windows' definitions add their own keys. A key of the file that a definition has no
	/// property for is kept when the asset is saved (Asset).
	/// </summary>
	public class DefinitionBinding {
		[JsonProperty("code")]
		[Description("The code the game knows the asset by.")]
		public string Code { get; set; }
	}

	/// <summary>A villager's definition: its code and the name it goes by.</summary>
	public class VillagerDefinitionBinding : DefinitionBinding {
		[JsonProperty("name")]
		[Description("The villager's name.")]
		public string Name { get; set; }
	}
}
