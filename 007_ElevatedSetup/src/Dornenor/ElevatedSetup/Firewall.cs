namespace Dornenor.ElevatedSetup
{
    using System.Net.NetworkInformation;
    using NetFwTypeLib;
    using Lansatia.Base;

    /// <summary>
    /// Holds the firewall setup used by Main; the class body here is empty.
    /// </summary>
    public class Firewall
    {
    }
}
