using System;

namespace Dornenor.AssetManager.Bindings.Design {
	/// <summary>A true or false that a type argument carries, for the code pickers' options (multi-select, keep order).</summary>
	public abstract class BoolType {
		public abstract bool Value { get; }

		internal static bool ValueOf(Type type) {
			return ((BoolType)Activator.CreateInstance(type)).Value;
		}
	}

	public sealed class BoolTypeTrue : BoolType {
		public override bool Value {
			get { return true; }
		}
	}

	public sealed class BoolTypeFalse : BoolType {
		public override bool Value {
			get { return false; }
		}
	}
}
