using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Dornenor.AssetManager.Bindings {
	/// <summary>A body type (.bodytype): species and accessories name it by its code.</summary>
	public class BodyTypeBinding : DefinitionBinding {
	}

	/// <summary>A species (.species): the body types of its male and female characters.</summary>
	public class SpeciesBinding : DefinitionBinding {
		[JsonProperty("male")]
		[Description("The male characters of the species.")]
		public SpeciesGenderBinding Male { get; set; } = new SpeciesGenderBinding();

		[JsonProperty("female")]
		[Description("The female characters of the species.")]
		public SpeciesGenderBinding Female { get; set; } = new SpeciesGenderBinding();
	}

	/// <summary>
	/// One gender of a species, shown unfolded in the grid. JsonObject keeps the serializer from
	/// writing it as the converter's text.
	/// </summary>
	[JsonObject]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SpeciesGenderBinding {
		[JsonProperty("bodyType")]
		[Description("The code of the body type.")]
		public string BodyType { get; set; }

		public override string ToString() {
			return BodyType ?? "";
		}
	}

	/// <summary>An accessory (.accessory): the body types it fits.</summary>
	public class AccessoryBinding : DefinitionBinding {
		[JsonProperty("bodyType")]
		[Description("The codes of the body types the accessory fits.")]
		public List<string> BodyType { get; set; } = new List<string>();
	}
}
