using System;
using System.IO;
using Dornenor.AssetManager.Bindings;
using Dornenor.AssetManager.Controls.Json;
using Lansatia.Base;
using Newtonsoft.Json.Linq;

namespace Dornenor.AssetManager {
	/// <summary>Where an asset stands against its file: untouched, edited since, or saved since.</summary>
	public enum AssetState {
		None,
		Edited,
		Saved
	}

	/// <summary>
	/// Where an asset's file stands: Native while it holds what the asset was read from or saved
	/// to; Changed when it changed on disk under unsaved edits; Missing when it was deleted.
	/// </summary>
	public enum SourceState {
		Native,
		Changed,
		Missing
	}

	/// <summary>
	/// One asset of an asset window: a JSON file under the content root with its code. Its
	/// definition (the type DefinitionType names) holds the file's values for the property grid;
	/// saving merges the definition over the file's JSON, keeping the keys it does not show.
	/// </summary>
	public abstract class Asset {
		private JObject _json;
		private string _text;
		private DefinitionBinding _definition;

		public string Code { get; set; }
		/// <summary>The asset's file.</summary>
		public string Source { get; set; }
		/// <summary>True while the asset differs from its file.</summary>
		public bool RequiresSaving { get; set; }
		public string StatusMessage { get; set; }
		public bool HasError { get; set; }
		public AssetState State { get; set; }
		public SourceState SourceState { get; set; }

		/// <summary>The data of the window that lists the asset.</summary>
		internal AssetControlData Data { get; set; }

		/// <summary>False until the file was read; an asset whose file could not be read is not saved over it.</summary>
		internal bool Readable {
			get { return _json != null; }
		}

		internal string DefinitionCode {
			get { return _definition == null ? null : _definition.Code; }
		}

		/// <summary>The values the property grid shows; null until the file was read.</summary>
		public object GetDefinition() {
			return _definition;
		}

		protected virtual Type DefinitionType {
			get { return typeof(DefinitionBinding); }
		}

		/// <summary>
		/// Reads the file at Source. A file that cannot be read leaves the asset in error, named by
		/// its file and with an empty definition.
		/// </summary>
		internal void Read() {
			try {
				var text = File.ReadAllText(Source);
				SetJson(JObject.Parse(text));
				_text = text;
				HasError = false;
				StatusMessage = Source;
			} catch (Exception ex) {
				_json = null;
				_text = null;
				_definition = (DefinitionBinding)Activator.CreateInstance(DefinitionType);
				_definition.Code = Code = PathFacade.GetFileNameWithoutExtension(Source);
				HasError = true;
				StatusMessage = "The file cannot be read: " + ex.Message;
			}
		}

		/// <summary>Makes the asset a new one with the code: an empty file, or a copy of the JSON given.</summary>
		internal void Create(string code, JObject json) {
			json = json == null ? new JObject() : (JObject)json.DeepClone();
			json["code"] = code;
			SetJson(json);
		}

		/// <summary>The file's JSON with the asset's values over it, as a save would write it.</summary>
		internal JObject ToJson() {
			return JsonAssetFile.Merge(_json, _definition);
		}

		/// <summary>Writes the asset to the file at the path; the path becomes its Source.</summary>
		internal void Write(string path) {
			var json = ToJson();
			var text = JsonAssetFile.ToText(json);
			File.WriteAllText(path, text);
			_json = json;
			_text = text;
			Source = path;
		}

		/// <summary>True when the text is not what the asset last read from or wrote to its file.</summary>
		internal bool DiffersFrom(string text) {
			return text != _text;
		}

		private void SetJson(JObject json) {
			_definition = (DefinitionBinding)JsonAssetFile.ToDefinition(json, DefinitionType);
			_json = json;
			Code = _definition.Code ?? "";
		}
	}
}
