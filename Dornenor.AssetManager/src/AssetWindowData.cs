using System;
using Dornenor.AssetManager.Bindings;

namespace Dornenor.AssetManager {
	// The data of the asset windows this program does not have yet. The code pickers name their
	// asset classes; with no window registered for their types, the pickers list none of them.

	public abstract class VillagerAssetControlData : AssetControlData {
		protected VillagerAssetControlData(ContentSystem content) : base(content) {
		}

		public class VillagerDefinitionAsset : Asset {
			protected override Type DefinitionType {
				get { return typeof(VillagerDefinitionBinding); }
			}
		}

		public class VillagerDialogueAsset : Asset {
		}

		public class VillagerDialoguePoolAsset : Asset {
		}

		public class VillagerDesignAsset : Asset {
		}

		public class VillagerJobAsset : Asset {
		}

		public class VillagerOutfitAsset : Asset {
		}

		public class VillagerPersonalityAsset : Asset {
		}
	}

	public abstract class StructureAssetControlData : AssetControlData {
		protected StructureAssetControlData(ContentSystem content) : base(content) {
		}

		public class StructureTemplateAsset : Asset {
		}

		public class TotemAsset : Asset {
		}
	}

	public abstract class PaletteAssetControlData : AssetControlData {
		protected PaletteAssetControlData(ContentSystem content) : base(content) {
		}

		public class PaletteGroupAsset : Asset {
		}
	}

	public abstract class AnimationAssetControlData : AssetControlData {
		protected AnimationAssetControlData(ContentSystem content) : base(content) {
		}

		public class PersonalityAsset : Asset {
		}
	}

	public abstract class CraftingAssetControlData : AssetControlData {
		protected CraftingAssetControlData(ContentSystem content) : base(content) {
		}

		public class RecipeAsset : Asset {
		}
	}

	public abstract class ClimateAssetControlData : AssetControlData {
		protected ClimateAssetControlData(ContentSystem content) : base(content) {
		}

		public class WeatherAsset : Asset {
		}
	}
}
