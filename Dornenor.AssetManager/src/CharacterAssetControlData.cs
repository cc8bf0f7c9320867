using System;
using System.Linq;
using System.Windows.Forms;
using Dornenor.AssetManager.Bindings;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The assets of the character window: body types (.bodytype), the species whose male and
	/// female characters use them (.species), and the accessories that fit them (.accessory, as
	/// the content builder reads them).
	/// </summary>
	public class CharacterAssetControlData : AssetControlData {
		public enum CharacterAssetType {
			BodyType,
			Species,
			Accessory
		}

		public abstract class CharacterAsset : Asset {
			public abstract CharacterAssetType Type { get; }
			/// <summary>The tree node the asset was last listed under.</summary>
			public TreeNode OwningNode { get; set; }
		}

		public class BodyTypeAsset : CharacterAsset {
			public override CharacterAssetType Type {
				get { return CharacterAssetType.BodyType; }
			}

			public BodyTypeBinding Definition {
				get { return (BodyTypeBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(BodyTypeBinding); }
			}
		}

		public class SpeciesAsset : CharacterAsset {
			public override CharacterAssetType Type {
				get { return CharacterAssetType.Species; }
			}

			public SpeciesBinding Definition {
				get { return (SpeciesBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(SpeciesBinding); }
			}
		}

		public class AccessoryAsset : CharacterAsset {
			public override CharacterAssetType Type {
				get { return CharacterAssetType.Accessory; }
			}

			public AccessoryBinding Definition {
				get { return (AccessoryBinding)GetDefinition(); }
			}

			protected override Type DefinitionType {
				get { return typeof(AccessoryBinding); }
			}
		}

		public CharacterAssetControlData(ContentSystem content) : base(content) {
			AddAssetKind(".bodytype", () => new BodyTypeAsset());
			AddAssetKind(".species", () => new SpeciesAsset());
			AddAssetKind(".accessory", () => new AccessoryAsset());
		}

		public override string GetAssetTypeName() {
			return "Character Asset";
		}

		/// <summary>The body types a species or an accessory names must be body types of the window.</summary>
		protected override string ValidateAsset(Asset asset) {
			var error = base.ValidateAsset(asset);
			var species = asset as SpeciesAsset;
			var accessory = asset as AccessoryAsset;
			var bodyTypes = species != null ? new[] { species.Definition.Male.BodyType, species.Definition.Female.BodyType }
				: accessory != null ? accessory.Definition.BodyType.ToArray() : new string[0];
			var unknown = bodyTypes.Where(code => !Assets.Values.OfType<BodyTypeAsset>().Any(bodyType => bodyType.Code == code)).Select(code => code ?? "").FirstOrDefault();
			if (error == null && unknown != null)
				error = "Unknown body type: " + unknown;
			return error;
		}
	}
}
