/*
 * Holds the shared settings for the auth client and its related services: credential and claim
 * format version strings, the local credentials file name, server hosts, request timeouts, public
 * keys, fixed salts, and the maps that turn server error keys into messages shown to users. Every
 * member is a public static field, so callers read the values straight from the class. Nothing
 * creates an instance.
 */
using System.Collections.Generic;

namespace Dornenor.Auth
{
    public sealed class AuthPublicConstants
    {
        /// <summary>
        /// The interpolated strings have no placeholders, so they are plain literals. The ".weak"
        /// variant is a separate value from the normal version and is not built from it.
        /// </summary>
        public static string PrivateCredentialsVersion = $"Dornenor.PrivateCredentials.1";
        public static string PrivateCredentialsVersionWeak = $"Dornenor.PrivateCredentials.1.weak";

        public static string ClaimVersion = $"Dornenor.Claim.3";

        /// <summary>
        /// Name of the local file that holds the private credentials.
        /// </summary>
        public static string PrivateCredentialsFilename = ".dat";

        /// <summary>
        /// 10000 ms, which is 10 seconds, for each request to the auth server.
        /// </summary>
        public static int AuthServerRequestTimeoutMilliseconds = 10000;

        public static string AuthServerHost = "https://auth.game.example";
        public static string LogServerHost = "http://log.game.example";
        public static string LauncherServerHost = "http://launcher.game.example";
        public static string AuthServerEmail = "noreply@game.example";
        public static string SupportForumsLink = "http://forums.game.example/forums/support.24/";

        public static byte[] AuthPublicKey = { };
        public static byte[] LauncherBuilderPublicKey = { };

        public static string ApiVersion = $"Dornenor.Auth.Api.3";
        public static string LogApiVersion = $"Dornenor.Log.Api.1";

        public static string ApiFixedFirstPassSalt = "$2a$10$PLACEHOLDERSALTVALUE00";
        public static string DornenorKeyFixedSalt = "$2a$04$PLACEHOLDERSALTVALUE01";

        /// <summary>
        /// Maps error keys returned by the auth API to text for users. The default comparer is
        /// ordinal and case-sensitive. The indexer throws KeyNotFoundException for an unknown key,
        /// so callers that may receive new keys should use TryGetValue.
        /// </summary>
        public static Dictionary<string, string> ApiErrors = new Dictionary<string, string> {
            { "error.logon.mismatch", "Incorrect password or email entered." },
            { "error.logon.notfound", "Account not found." },
            { "error.logon.notconfirmed", "Account is not confirmed yet (have you clicked the link in your sign-up e-mail?)" },
            { "error.logon.loggedin", "Logged out because the account was logged in somewhere else." },
            { "error.logon.outdated", "Account has been modified since it was last used to log-in." },
            { "error.generic", "Server error." },
            { "error.username.invalid", "Username has not been accepted by the server. (did you bypass the launcher ?)" },
            { "error.username.exists", "Username is already in use." },
            { "error.email.invalid", "Email address has not been accepted by the server. (did you bypass the launcher ?)" },
            { "error.email.exists", "Email address is already in use." },
            { "error.email.couldnotsend", "Could not send an e-mail to the associated address." },
            { "error.token.invalid", "This confirm/password reset token is invalid." },
            { "error.token.expired", "This confirm/password reset token has expired." },
            { "error.password.weak", "Password needs to be at least 6 characters long and not be the same as the username and email." },
            { "error.rate.limit", "You are doing that too much. Try again in a few minutes." },
            { "error.validation.invalid", "Please re-enter login details." },
            { "error.staxelkey.notValid", "DornenorKey is not valid." },
            { "error.staxelkey.alreadyPremium", "Account is already premium." },
            { "error.staxelkey.alreadyClaimed", "DornenorKey has already been claimed by another user." },
            { "error.accounts.accessrights", "Insufficient accounts access rights." },
            { "error.confirmed.invalid", "Invalid confirmed value." }
        };

        /// <summary>
        /// A separate map for the log API. Its "error.generic" entry is kept apart from the one in
        /// ApiErrors.
        /// </summary>
        public static Dictionary<string, string> LogApiErrors = new Dictionary<string, string> {
            { "error.generic", "Server error." },
            { "error.save.failed", "The log server failed to store the crash logs." },
            { "error.save.invalidarchive", "An error occurred while processing the crash logs." }
        };

        /// <summary>
        /// "o" is the .NET round-trip specifier. It writes ISO 8601 text with fractional seconds
        /// and offset information, so the value parses back exactly.
        /// </summary>
        public static string DateTimeFormat = "o";
        /// <summary>
        /// A value of 1.0 means one day before expiry.
        /// </summary>
        public static double SuggestRefreshIfExpiredWithinDays = 1.0;

        public static int SteamAppId = 0;
        public static string GalaxyAppId = "YOUR_GALAXY_APP_ID";

        public static double AppConnectionTimeout = 10.0;
    }
}
