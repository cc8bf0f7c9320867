using System;
using System.Collections.Generic;
using System.IO;

namespace Lansatia.Base
{
    /// <summary>
    /// Splits a command line into switches (/name, /name=value, /name:value, --name=value) and
    /// bare arguments. A path such as /home/user/content stays a bare argument.
    /// </summary>
    public sealed class CommandLineParser
    {
        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _arguments = new List<string>();

        public CommandLineParser(string[] args)
        {
            foreach (var arg in args)
            {
                string name = null;
                if (arg.StartsWith("--", StringComparison.Ordinal))
                    name = arg.Substring(2);
                else if (arg.StartsWith("/", StringComparison.Ordinal) && !File.Exists(arg) && !Directory.Exists(arg))
                    name = arg.Substring(1);
                var split = name?.IndexOfAny(new[] { '=', ':' }) ?? -1;
                var key = split < 0 ? name : name.Substring(0, split);
                if (string.IsNullOrEmpty(key) || key.IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    _arguments.Add(arg);
                    continue;
                }
                Parameters[key] = split < 0 ? "" : name.Substring(split + 1);
            }
        }

        /// <summary>A switch given with no value is true; an absent one takes the default.</summary>
        public bool BoolParameter(string name, bool defaultValue)
        {
            string value;
            if (!Parameters.TryGetValue(name, out value))
                return defaultValue;
            if (value.Length == 0)
                return true;
            bool result;
            return bool.TryParse(value, out result) ? result : defaultValue;
        }

        public bool HasArguments()
        {
            return _arguments.Count > 0;
        }

        public string LastArgument()
        {
            return _arguments[_arguments.Count - 1];
        }
    }
}
