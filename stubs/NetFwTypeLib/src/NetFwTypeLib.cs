// Stand-in for Interop.NetFwTypeLib.dll, the interop assembly of the Windows firewall's COM type library
// (hnetcfg.dll): the interfaces, enums and classes the elevated setup calls. The firewall is a host
// service; this policy keeps its rules in a file (firewall.rules) beside the program, so a later run sees them.
// As with the real interop, `new NetFwPolicy2()` and `new NetFwRule()` create the coclasses; here they are
// plain managed classes, so no COM activation is needed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string ApplicationName { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        bool Enabled { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), CoClass(typeof(NetFwPolicy2Class))]
    public interface NetFwPolicy2 : INetFwPolicy2
    {
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), CoClass(typeof(NetFwRuleClass))]
    public interface NetFwRule : INetFwRule
    {
    }

    public class NetFwRuleClass : NetFwRule
    {
        public string Name { get; set; }
        public string ApplicationName { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; } = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
        public NET_FW_ACTION_ Action { get; set; } = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
        public bool Enabled { get; set; }
    }

    public class NetFwPolicy2Class : NetFwPolicy2
    {
        public INetFwRules Rules { get; } = new RuleFile();

        /// <summary>One rule a line: name, application, direction, action, enabled (tab-separated).</summary>
        private sealed class RuleFile : INetFwRules
        {
            private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall.rules");

            public void Add(INetFwRule rule)
            {
                File.AppendAllText(FilePath, string.Join("\t", rule.Name, rule.ApplicationName, (int)rule.Direction, (int)rule.Action, rule.Enabled) + "\n");
            }

            public IEnumerator GetEnumerator()
            {
                var rules = new List<INetFwRule>();
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var fields = line.Split('\t');
                        if (fields.Length < 5)
                            continue;
                        rules.Add(new NetFwRuleClass
                        {
                            Name = fields[0],
                            ApplicationName = fields[1],
                            Direction = (NET_FW_RULE_DIRECTION_)int.Parse(fields[2]),
                            Action = (NET_FW_ACTION_)int.Parse(fields[3]),
                            Enabled = bool.Parse(fields[4])
                        });
                    }
                }
                return rules.GetEnumerator();
            }
        }
    }
}
