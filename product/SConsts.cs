/*
 * Shares fixed string constants among callers: one update web address and several registry key
 * paths beginning with SOFTWARE.
 */
namespace product
{
    public static class SConsts
    {
        public const string UpdateBaseUrl = "http://www.vendor.example/scripts/dt_version.php";

        /// <summary>
        /// The @ prefix keeps each backslash literal, so path separators need no escaping.
        /// </summary>
        public const string RegKeyBase = @"SOFTWARE\Example Vendor\DTune";
        public const string RegKeyStartupRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string RegKeyBaseSDK = @"SOFTWARE\Example Vendor\SDK";
        public const string RegKeyIE = @"SOFTWARE\Microsoft\Internet Explorer";
    }
}
