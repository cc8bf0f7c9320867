/*
 * Builds an en-GB .lang file from a Yarn dialogue file whose lines must all be tagged, so it
 * belongs after DialogueLineAdder. After two header rows, each line is written as
 * "code.line:N=text", with Yarn "$name;" format specifiers replaced by numbered placeholders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Lansatia.Base;
using Yarn;

namespace Dornenor.ContentBuilder {
	class DialogueTranslationFileGenerator {
		internal static void GenerateTranslationFile(string file, string code) {
			var dialogue = new Dialogue(null);

			dialogue.LogDebugMessage = delegate (string message) {
			};

			dialogue.LogErrorMessage = delegate (string message) {
				Console.WriteLine(message);
			};

			dialogue.LoadFile(file, false, false, null);
			var table = dialogue.GetStringTable();
			var newTable = new Dictionary<string, string>();
			bool untagged = false;

			foreach(var line in table) {
				if(!line.Key.StartsWith("line:")) {
					untagged = true;
				} else {
					newTable[line.Key] = line.Value;
				}
			}

			// A single untagged line aborts generation and no file is written.
			if(untagged) {
				Console.WriteLine("Untagged lines in {0}", file);
				return;
			}

			// Lazy match from "$" to the first ";".
			var formatSpecifierMatcher = new Regex(@"\$(.*?);");

			// Use a string builder for efficient concatenation of lines into the output page.
			var sb = new StringBuilder();
			// Create the two first header rows.
			// These tell the translation system i18n what language these lines are written in.
			WriteTranslationLine(sb, "language.code", null, "en-GB");
			WriteTranslationLine(sb, "language", null, "English");
			foreach(var pair in newTable) {
				var value = pair.Value;

				var matches = formatSpecifierMatcher.Matches(value);
				for(int i = 0; i < matches.Count; i++) {
					var match = matches[i];
					var key = match.ToString();
					// Strips the leading "$" and trailing ";". Example: "Hi $name; you owe $sum;"
					// becomes "Hi {0-name} you owe {1-sum}".
					key = key.Substring(1, key.Length - 2);
					value = value.Replace(match.ToString(), "{" + i + "-" + key + "}");
				}

				WriteTranslationLine(sb, code, pair.Key, value);
			}

			// Write the output to a file
			var outputPath = file.Substring(0, file.LastIndexOf('.')) + "_en_GB.lang";
			AtomicFile.WriteText(outputPath, sb.ToString());
			Console.WriteLine("Wrote .lang file to: " + outputPath);
		}

		/// <summary>
		/// Writes "code.hash=line"; with a null or empty hash the dot is left out, which gives the
		/// header rows "language.code=en-GB" and "language=English".
		/// </summary>
		private static void WriteTranslationLine(StringBuilder sb, string code, string hash, string line) {

			sb.Append(code);

			if(!String.IsNullOrEmpty(hash)) {
				sb.Append('.').Append(hash);
			}
			sb.Append("=");
			sb.Append(line);
			sb.AppendLine();
		}
	}
}
