namespace Dornenor.ElevatedSetup
{
    using System.Net.NetworkInformation;
    using NetFwTypeLib;
    using Lansatia.Base;

    /// <summary>
    /// Holds the firewall setup used by Main.
    /// </summary>
    public class Firewall
    {
        /// <summary>
        /// Makes sure an enabled inbound allow rule exists for the program, adding one named
        /// <paramref name="name"/> if none does, so a second run adds nothing. False (and a log
        /// line) when the firewall policy can't be read or changed.
        /// </summary>
        public static bool EnsureFirewallOpen(string name, string exePath)
        {
            try
            {
                var policy = new NetFwPolicy2();

                foreach (INetFwRule rule in policy.Rules)
                {
                    if (string.Equals(rule.ApplicationName, exePath, System.StringComparison.OrdinalIgnoreCase)
                        && rule.Direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN
                        && rule.Action == NET_FW_ACTION_.NET_FW_ACTION_ALLOW
                        && rule.Enabled)
                        return true;
                }

                var newRule = new NetFwRule();
                newRule.Name = name;
                newRule.ApplicationName = exePath;
                newRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                newRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                newRule.Enabled = true;
                policy.Rules.Add(newRule);
                return true;
            }
            catch (System.Exception e)
            {
                Logger.WriteLine("Failed to open the firewall for " + name + " (" + exePath + "): " + e.Message);
                return false;
            }
        }
    }
}
