// Stand-in for YarnSpinner.dll, the dialogue library the game shipped its own build of (not
// served). Declared with just the members the content builder's dialogue tagging calls
// (DialogueLineAdder, DialogueTranslationFileGenerator); their work is filled in with the
// dialogue-tagging issue (issue 7), until then they throw NotImplementedException.
using System;
using System.Collections.Generic;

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
        public struct NodeInfo
        {
            public string title;
            public string tags;
            public List<string> body;

            public List<string> tagsList
            {
                get { throw new NotImplementedException("Yarn stand-in: filled in with issue 7"); }
            }
        }

        public NodeInfo[] GetNodesFromText(string text, NodeFormat format)
        {
            throw new NotImplementedException("Yarn stand-in: filled in with issue 7");
        }
    }

    public class Dialogue
    {
        public Action<string> LogDebugMessage;
        public Action<string> LogErrorMessage;
        public Loader loader = new Loader();

        public Dialogue(VariableStorage continuity)
        {
        }

        public void LoadFile(string fileName, bool showTokens, bool showParseTree, string onlyConsiderNode)
        {
            throw new NotImplementedException("Yarn stand-in: filled in with issue 7");
        }

        public Dictionary<string, LineInfo> GetStringInfoTable()
        {
            throw new NotImplementedException("Yarn stand-in: filled in with issue 7");
        }

        public Dictionary<string, string> GetStringTable()
        {
            throw new NotImplementedException("Yarn stand-in: filled in with issue 7");
        }
    }
}
