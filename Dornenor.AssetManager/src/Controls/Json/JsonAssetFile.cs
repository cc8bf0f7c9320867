using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornenor.AssetManager.Controls.Json {
	/// <summary>
	/// The JSON of an asset file and its definition: the definition reads the keys it has properties
	/// for, and is merged back over the file's JSON, so the keys it does not show are kept (nested
	/// objects are merged key by key, lists replaced).
	/// </summary>
	public static class JsonAssetFile {
		private static readonly JsonSerializer Serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };

		public static object ToDefinition(JObject json, Type definitionType) {
			return json.ToObject(definitionType, Serializer);
		}

		/// <summary>A copy of the file's JSON with the definition's values over it.</summary>
		public static JObject Merge(JObject json, object definition) {
			var merged = (JObject)json.DeepClone();
			merged.Merge(JObject.FromObject(definition, Serializer), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
			return merged;
		}

		public static string ToText(JObject json) {
			return json.ToString(Formatting.Indented);
		}
	}
}
