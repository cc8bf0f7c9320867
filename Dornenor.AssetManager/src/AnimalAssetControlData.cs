using System;
using System.Linq;
using Dornenor.AssetManager.Bindings;

namespace Dornenor.AssetManager {
	/// <summary>The assets of the animal window: farm animals (.farmanimal), pets (.pet) and animal models (.animalmodel).</summary>
	public class AnimalAssetControlData : AssetControlData {
		public enum AnimalAssetType {
			FarmAnimal,
			Pet,
			AnimalModel
		}

		public abstract class AnimalAsset : Asset {
			public abstract AnimalAssetType Type { get; }
		}

		public class FarmAnimalAsset : AnimalAsset {
			public override AnimalAssetType Type {
				get { return AnimalAssetType.FarmAnimal; }
			}

			public FarmAnimalBinding Definition {
				get { return (FarmAnimalBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(FarmAnimalBinding); }
			}
		}

		public class PetAsset : AnimalAsset {
			public override AnimalAssetType Type {
				get { return AnimalAssetType.Pet; }
			}

			public PetBinding Definition {
				get { return (PetBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(PetBinding); }
			}
		}

		public class AnimalModelAsset : AnimalAsset {
			public override AnimalAssetType Type {
				get { return AnimalAssetType.AnimalModel; }
			}

			public AnimalModelBinding Definition {
				get { return (AnimalModelBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(AnimalModelBinding); }
			}
		}

		public AnimalAssetControlData(ContentSystem content) : base(content) {
			AddAssetKind(".farmanimal", () => new FarmAnimalAsset());
			AddAssetKind(".pet", () => new PetAsset());
			AddAssetKind(".animalmodel", () => new AnimalModelAsset());
		}

		public override string GetAssetTypeName() {
			return "Animal";
		}

		/// <summary>A farm animal's or pet's model must be one of the animal models.</summary>
		protected override string ValidateAsset(Asset asset) {
			var error = base.ValidateAsset(asset);
			var farmAnimal = asset as FarmAnimalAsset;
			var pet = asset as PetAsset;
			var model = farmAnimal != null ? farmAnimal.Definition.Model : pet != null ? pet.Definition.Model : null;
			if (error == null && !String.IsNullOrEmpty(model) && !Assets.Values.OfType<AnimalModelAsset>().Any(other => other.Code == model))
				error = "Unknown animal model: " + model;
			return error;
		}
	}
}
