/*
 * Tags untagged Yarn dialogue lines with "#line:N" identifiers in place. AddLines reads a
 * .dialogue or .npcconversation descriptor to find the JSON node file it points to and its code,
 * loads that file with Yarn to get the string table, then parses the raw nodes again so it can
 * edit each untagged line's body text. New numbers are chosen relative to existing tags so they
 * sort between their neighbours, and the nodes are written back as indented JSON through
 * ConvertNodes. GetFormatFromFileName maps file extensions to Yarn formats for loading and
 * writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Lansatia.Base;
using Yarn;

namespace Dornenor.ContentBuilder {
	class DialogueLineAdder {
		/// <summary>
		/// Adds line tags for lines that dont have tags yet, and does so globally.
		/// </summary>
		/// <param name="dialogueFile">Path to .dialogue or .npcconversation file.</param>
		/// <returns>file path of tagged file</returns>
		internal static string AddLines(string dialogueFile, out string code) {
			// code stays null if the file is rejected before its descriptor is read; every skip
			// returns null, while a file with nothing to tag returns its path unchanged.
			code = null;
			if(!dialogueFile.EndsWith(".dialogue", StringComparison.OrdinalIgnoreCase) && !dialogueFile.EndsWith(".npcconversation", StringComparison.OrdinalIgnoreCase)) {
				Console.WriteLine("Invalid file for tagging " + dialogueFile + ", must be a .dialogue or .npcconversation file.");
				return null;
			}

			string jsonFile;
			Blob blob = BlobAllocator.Blob(true);
			using(FileStream stream = File.OpenRead(dialogueFile)) {
				blob.LoadJsonStream(stream);
			}
			if(dialogueFile.EndsWith(".dialogue", StringComparison.OrdinalIgnoreCase)) {
				// The descriptor's "dialogue" or "conversation" entry is a path relative to the
				// content root.
				jsonFile = PathFacade.Combine(Dornenor.Properties.ContentRoot, blob.GetString("dialogue"));
			} else {
				jsonFile = PathFacade.Combine(Dornenor.Properties.ContentRoot, blob.GetString("conversation"));
			}
			// code is read before the blob is released and reaches the caller through the out
			// parameter.
			code = blob.GetString("code");
			Blob.Deallocate(ref blob);


			if(!PathFacade.FileExists(jsonFile)) {
				System.Console.Write("No such dialogue json file: " + jsonFile);
				return null;
			}

			// An unrecognised extension becomes Unknown here instead of throwing, so it is
			// reported and skipped below.
			NodeFormat nodeFormat;
			try {
				nodeFormat = GetFormatFromFileName(jsonFile);
			} catch(FormatException) {
				nodeFormat = NodeFormat.Unknown;
			}

			if(nodeFormat != NodeFormat.JSON) {
				System.Console.WriteLine("Skipping file {0}, which is in unsupported format '{1}'", jsonFile, nodeFormat);
				return null;
			}

			// Counter for lines after the last existing tag: starts at 10000100 and steps by 100;
			// each existing tag resets it to that tag plus 100.
			int lineNum = 10000100;
			var dialogue = new Dialogue(null);

			dialogue.LogDebugMessage = delegate (string message) {
			};

			dialogue.LogErrorMessage = delegate (string message) {
				Console.WriteLine(message);
			};

			try {
				// Any load failure, including Yarn compile errors, skips this file rather than
				// aborting the run.
				dialogue.LoadFile(jsonFile, false, false, null);
			} catch {
				Console.WriteLine("Skipping file {0} due to compilation errors.", jsonFile);
				return null;
			}

			var lines = new List<KeyValuePair<string, LineInfo>>();
			var existingLineTags = new HashSet<string>();

			// Collect all lines, and remember every line ID already in use.
			foreach(var keyPair in dialogue.GetStringInfoTable()) {
				lines.Add(keyPair);
				existingLineTags.Add(keyPair.Key);
			}

			if(lines.Count == 0) {
				var message = $"{jsonFile} had no lines.";
				Console.WriteLine(message);
				return jsonFile;
			}

			// The second parse yields raw node bodies, which the string table does not expose, so
			// tags can be appended to the exact source lines.
			var format = GetFormatFromFileName(jsonFile);
			Yarn.Loader.NodeInfo[] nodes;

			using(var reader = new StreamReader(jsonFile)) {
				nodes = dialogue.loader.GetNodesFromText(reader.ReadToEnd(), format);
			}

			var nodeDict = new Dictionary<string, Yarn.Loader.NodeInfo>();

			foreach(var node in nodes) {
				// A later node with a duplicate title replaces the earlier one.
				nodeDict[node.title] = node;
			}

			bool changesWereMade = false;
			// Number of the most recent tag seen or generated; it stays 0 until the first one,
			// which selects the new-group branch below.
			int inBetweenLines = 0;

			for(int i = 0; i < lines.Count; i++) {
				var line = lines[i];

				// Already-tagged line: its number becomes the base for following insertions, e.g.
				// line:10000200 sets inBetweenLines to 10000200 and lineNum to 10000300.
				if(line.Key.StartsWith("line:")) {
					inBetweenLines = int.Parse(line.Key.Substring(5, line.Key.Length - 5));
					lineNum = inBetweenLines + 100;
					existingLineTags.Add(line.Key);
					continue;
				}

				var node = nodeDict[line.Value.nodeName];

				// Nodes tagged rawText are left untouched.
				if(node.tagsList.FindIndex((string j) => { return j == "rawText"; }) != -1) {
					continue;
				}

				var body = node.body;
				// lineNumber is 1-based, hence the -1.
				var curLine = body[line.Value.lineNumber - 1];

				string lineTag;

				// find the next tagged line
				var nextIL = 0;
				// The nearest tagged line after this one bounds how far inserted numbers may grow;
				// 0 means none follows.
				for(int j = i+1; j < lines.Count; j++) {
					var key = lines[j].Key;
					if(key.StartsWith("line:")) {
						nextIL = int.Parse(key.Substring(5, key.Length - 5));
						break;
					}
				}

				if(nextIL > 0) {
					// previous in-between line tag
					if(inBetweenLines > 0) {
						var newTag = 0;

						// Example: previous 10000200, next 10000300: 10000200 is a multiple of 10
						// and next is not 10000210, so the tag is 10000210, and a further line
						// gets 10000220. Had next been 10000210, the step would be 1, giving
						// 10000201.
						if(inBetweenLines % 10 == 0 && nextIL != inBetweenLines + 10) {
							// if divisible by 10, check if one more line tag is needed in-between
							newTag = inBetweenLines = inBetweenLines + 10;
						} else {
							// append automatically
							newTag = inBetweenLines = inBetweenLines + 1;
						}

						// Rounds lineNum up to the next hundred, e.g. 10000210 gives 10000300.
						lineNum = (int)Math.Ceiling((double)inBetweenLines / 100) * 100;
						inBetweenLines = newTag;
						lineTag = "line:" + IntegerStrings.ToString(newTag);
					} else {
						// is a new group of lines
						var newTag = 0;
						// No tag seen yet but one follows: 10000010 if there is room, or 10000001
						// when the following tag is itself 10000010 (10000010 % 10000000 == 10).
						if(nextIL % 10000000 == 10) {
							newTag = 10000001;
						} else {
							newTag = 10000010;
						}
						inBetweenLines = newTag;
						lineTag = "line:" + IntegerStrings.ToString(newTag);
					}
				} else {
					// No tagged line follows, so the running counter is used: 10000100, 10000200,
					// and so on.
					lineTag = "line:" + IntegerStrings.ToString(lineNum);
					lineNum += 100;
				}

				// A generated number already in use would give two lines the same ID, so the whole
				// run stops.
				if(existingLineTags.Contains(lineTag)) {
					throw new System.Exception("Too many inbetween insertions has resulted in a tag collision!");
				}

				// Example: "Hello" becomes "Hello #line:10000210".
				var newLine = string.Format("{0} #{1}", curLine, lineTag);
				body[line.Value.lineNumber - 1] = newLine;
				existingLineTags.Add(lineTag);

				node.body = body;
				// Stores the edited node back under its title; the dictionary's values are what
				// get serialized.
				nodeDict[line.Value.nodeName] = node;

				changesWereMade = true;
			}

			// A file with no new tags is not rewritten.
			if(!changesWereMade) {
				return jsonFile;
			}

			var contents = "";

			var sourceFormat = GetFormatFromFileName(jsonFile);

			switch(sourceFormat) {
				case NodeFormat.Text:
				case NodeFormat.JSON:
					contents = ConvertNodes(nodeDict.Values, nodeFormat);
					break;
				default:
					throw new ArgumentOutOfRangeException();

			}

			// Overwrites the JSON node file in place.
			using(StreamWriter file = new StreamWriter(jsonFile)) {
				file.Write(contents);
			}

			return jsonFile;
		}

		/// <summary>
		/// Matches extensions case-insensitively; anything other than .json, .yarn.txt or .node
		/// throws FormatException.
		/// </summary>
		internal static Yarn.NodeFormat GetFormatFromFileName(string fileName) {
			Yarn.NodeFormat format;

			if(fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) {
				format = Yarn.NodeFormat.JSON;
			} else if(fileName.EndsWith(".yarn.txt", StringComparison.OrdinalIgnoreCase)) {
				format = Yarn.NodeFormat.Text;
			} else if(fileName.EndsWith(".node", StringComparison.OrdinalIgnoreCase)) {
				format = Yarn.NodeFormat.SingleNodeText;
			} else {
				throw new FormatException(string.Format("Unknown file format for file '{0}'", fileName));
			}

			return format;
		}

		/// <summary>
		/// Only JSON output is supported; any other format throws.
		/// </summary>
		internal static string ConvertNodes(IEnumerable<Yarn.Loader.NodeInfo> nodes, Yarn.NodeFormat format) {
			switch(format) {
				case Yarn.NodeFormat.JSON:
					return JsonConvert.SerializeObject(nodes, Formatting.Indented);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
