using System;

namespace Dornenor {
    /// <summary>
    /// Checks of what players type for a server. A server name also names the server's storage
    /// folder, so it holds no character a file name can't hold on Windows.
    /// </summary>
    public static class Checks {
        private static readonly char[] InvalidServernameCharacters = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

        /// <summary>
        /// 3 to 16 characters, none of them a control character or one of &lt;&gt;:"/\|?*.
        /// </summary>
        public static bool IsValidServername(string name) {
            if (name == null || name.Length < 3 || name.Length > 16) {
                return false;
            }
            foreach (var character in name) {
                if (char.IsControl(character) || Array.IndexOf(InvalidServernameCharacters, character) >= 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 3 to 64 characters.
        /// </summary>
        public static bool IsValidServerPassword(string password) {
            return password != null && password.Length >= 3 && password.Length <= 64;
        }
    }
}
