// Stand-in for YarnSpinner.dll, the dialogue library the game shipped its own build of (not
// served). A small working replacement with just the members the content builder's dialogue
// tagging calls (DialogueLineAdder, DialogueTranslationFileGenerator): it reads a JSON dialogue
// (an array of nodes with title, tags and a body of lines joined by "\n") and lists its text lines.
// A text line's key is "line:N" where it carries the tag #line:N; commands (<<...>>), options
// ([[...]]), shortcut options (->), comments (//) and blank lines are not text lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Yarn
{
    public enum NodeFormat
    {
        Unknown,
        SingleNodeText,
        JSON,
        Text
    }

    /// <summary>Where a string of the dialogue comes from: its node and its 1-based line in the node body.</summary>
    public struct LineInfo
    {
        public string nodeName;
        public int lineNumber;
    }

    public interface VariableStorage
    {
    }

    public class Loader
    {
        /// <summary>A node as the JSON file holds it; serialised back in the same shape.</summary>
        public struct NodeInfo
        {
            public string title;
            public string tags;
            [JsonConverter(typeof(BodyConverter))]
            public List<string> body;

            /// <summary>The space-separated tags.</summary>
            [JsonIgnore]
            public List<string> tagsList
            {
                get { return (tags ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
            }
        }

        /// <summary>The body is one string in the file, a list of its lines here.</summary>
        private class BodyConverter : JsonConverter<List<string>>
        {
            public override List<string> ReadJson(JsonReader reader, Type objectType, List<string> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return ((string)reader.Value ?? "").Replace("\r\n", "\n").Split('\n').ToList();
            }

            public override void WriteJson(JsonWriter writer, List<string> value, JsonSerializer serializer)
            {
                writer.WriteValue(string.Join("\n", value));
            }
        }

        public NodeInfo[] GetNodesFromText(string text, NodeFormat format)
        {
            if (format != NodeFormat.JSON)
                throw new NotSupportedException("Yarn stand-in: only JSON dialogue is read, not " + format);
            return JsonConvert.DeserializeObject<NodeInfo[]>(text);
        }
    }

    public class Dialogue
    {
        public Action<string> LogDebugMessage;
        public Action<string> LogErrorMessage;
        public Loader loader = new Loader();

        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private readonly Dictionary<string, LineInfo> stringInfo = new Dictionary<string, LineInfo>();

        /// <summary>No variables are read here: the continuity is not kept.</summary>
        public Dialogue(VariableStorage continuity)
        {
        }

        /// <summary>
        /// Adds the text lines of a JSON dialogue to the string tables, in file order (only those of
        /// the node onlyConsiderNode if given). Nodes tagged rawText hold no lines. Nothing is
        /// compiled, so showTokens and showParseTree have nothing to show. A file in another format
        /// or a line tag used twice is logged as an error and thrown.
        /// </summary>
        public void LoadFile(string fileName, bool showTokens, bool showParseTree, string onlyConsiderNode)
        {
            if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                Fail("Yarn stand-in: only JSON dialogue is read: " + fileName);
            LogDebugMessage?.Invoke("Loading " + fileName);
            foreach (var node in loader.GetNodesFromText(File.ReadAllText(fileName), NodeFormat.JSON))
            {
                if ((onlyConsiderNode != null && node.title != onlyConsiderNode) || node.tagsList.Contains("rawText"))
                    continue;
                for (var i = 0; i < node.body.Count; i++)
                {
                    var line = node.body[i].Trim();
                    if (line.Length == 0 || line.StartsWith("<<") || line.StartsWith("[[") || line.StartsWith("->") || line.StartsWith("//"))
                        continue;
                    var tag = Regex.Match(line, @"\s*#(line:\S+)");
                    var key = tag.Success ? tag.Groups[1].Value : node.title + "-" + (i + 1);
                    if (strings.ContainsKey(key))
                        Fail("Duplicate line tag " + key + " in " + fileName + ", node " + node.title);
                    strings[key] = tag.Success ? line.Remove(tag.Index, tag.Length).Trim() : line;
                    stringInfo[key] = new LineInfo { nodeName = node.title, lineNumber = i + 1 };
                }
            }
        }

        public Dictionary<string, LineInfo> GetStringInfoTable()
        {
            return stringInfo;
        }

        public Dictionary<string, string> GetStringTable()
        {
            return strings;
        }

        private void Fail(string message)
        {
            LogErrorMessage?.Invoke(message);
            throw new InvalidDataException(message);
        }
    }
}
