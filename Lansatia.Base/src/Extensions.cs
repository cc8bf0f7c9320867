using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lansatia.Base
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static HashSet<T> ToSet<T>(this IEnumerable<T> items)
        {
            return new HashSet<T>(items);
        }

        public static int RemoveAll<T>(this HashSet<T> set, Func<T, bool> predicate)
        {
            return set.RemoveWhere(x => predicate(x));
        }

        public static List<T> Sorted<T>(this IEnumerable<T> items)
        {
            var list = items.ToList();
            list.Sort();
            return list;
        }

        public static List<T> Sorted<T>(this IEnumerable<T> items, Comparison<T> comparison)
        {
            var list = items.ToList();
            list.Sort(comparison);
            return list;
        }

        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static TValue GetOrInsert<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }
            return value;
        }

        /// <summary>True when the collection holds nothing.</summary>
        public static bool Empty(this ICollection collection)
        {
            return collection.Count == 0;
        }

        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>The path of <paramref name="path"/> as seen from <paramref name="baseDir"/>, with ".." where it lies outside.</summary>
        public static string MakePathRelative(string baseDir, string path)
        {
            var from = PathFacade.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var to = PathFacade.GetFullPath(path).Split(Path.DirectorySeparatorChar);
            var common = 0;
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], comparison))
                common++;
            var parts = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common));
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Splits "[scheme://]host[:port]" (an IPv6 host in brackets) and resolves the host. With
        /// no scheme, "tcp" is assumed.
        /// </summary>
        public static void ProcessAddress(this string address, int defaultPort, out string scheme, out string host, out int port, out bool hadScheme, out AddressFamily family, out IPAddress ipAddress)
        {
            var rest = address.Trim();
            var schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            hadScheme = schemeEnd >= 0;
            scheme = hadScheme ? rest.Substring(0, schemeEnd).ToLowerInvariant() : "tcp";
            if (hadScheme)
                rest = rest.Substring(schemeEnd + 3);
            port = defaultPort;
            string portText = null;
            if (rest.StartsWith("[", StringComparison.Ordinal))
            {
                var close = rest.IndexOf(']');
                host = rest.Substring(1, close - 1);
                if (close + 1 < rest.Length && rest[close + 1] == ':')
                    portText = rest.Substring(close + 2);
            }
            else
            {
                var colon = rest.LastIndexOf(':');
                host = colon >= 0 && rest.IndexOf(':') == colon ? rest.Substring(0, colon) : rest;
                if (host.Length != rest.Length)
                    portText = rest.Substring(colon + 1);
            }
            if (!string.IsNullOrEmpty(portText))
                port = int.Parse(portText, CultureInfo.InvariantCulture);
            if (!IPAddress.TryParse(host, out ipAddress))
                ipAddress = Dns.GetHostAddresses(host).First();
            family = ipAddress.AddressFamily;
        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>Restores the process's main window and brings it to the front (a Windows window call: nothing elsewhere).</summary>
        public static void RestoreAndBringToFront(this Process process)
        {
            if (!IsWindows || process.MainWindowHandle == IntPtr.Zero)
                return;
            ShowWindow(process.MainWindowHandle, 9);
            SetForegroundWindow(process.MainWindowHandle);
        }

        /// <summary>Shows a grey hint in an empty text box (a Windows window call: nothing elsewhere).</summary>
        public static void SetTextBoxCueBanner(this Control owner, TextBox textBox, string text)
        {
            if (!IsWindows)
                return;
            SendMessage(textBox.Handle, 0x1501, (IntPtr)1, text);
        }
    }
}
