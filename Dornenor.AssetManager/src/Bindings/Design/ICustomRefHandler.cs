using System.Collections.Generic;
using System.ComponentModel;

namespace Dornenor.AssetManager.Bindings.Design {
	/// <summary>What CustomRefTypeEditor offers: a heading and the references under it.</summary>
	public interface ICustomRefHandler {
		string GetDescription();
		IEnumerable<CustomRef> GetReferences(ITypeDescriptorContext context);
	}

	/// <summary>One reference: the value stored (its text) and, where it has one, the name shown.</summary>
	public class CustomRef {
		public CustomRef(object reference, string displayName = null) {
			Ref = reference;
			DisplayName = displayName;
		}

		public object Ref { get; private set; }
		public string DisplayName { get; private set; }
	}
}
