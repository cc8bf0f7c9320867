using System.ComponentModel;
using System.Drawing.Design;
using Dornenor.AssetManager.Bindings.Design;
using Newtonsoft.Json;

namespace Dornenor.AssetManager.Bindings {
	/// <summary>A farm animal (.farmanimal): its code and the animal model it is drawn with.</summary>
	public class FarmAnimalBinding : DefinitionBinding {
		[JsonProperty("model")]
		[Description("The code of the animal model the animal is drawn with.")]
		public string Model { get; set; }
	}

	/// <summary>A pet (.pet): its code and the animal model it is drawn with.</summary>
	public class PetBinding : DefinitionBinding {
		[JsonProperty("model")]
		[Description("The code of the animal model the pet is drawn with.")]
		public string Model { get; set; }
	}

	/// <summary>An animal model (.animalmodel): its code and its voxel model file.</summary>
	public class AnimalModelBinding : DefinitionBinding {
		[JsonProperty("modelFile")]
		[Description("The model file (.qb or .layered), relative to the content root.")]
		[Editor(typeof(ModelFilePathTypeEditor), typeof(UITypeEditor))]
		public string ModelFile { get; set; }
	}
}
