/*
 * Keeps the library's fixed strings as constants in one internal class, so code elsewhere in the
 * library names them rather than spelling them out. Being const, each value is compiled into the
 * code that uses it, so nothing is looked up at run time and an edit takes effect only on a
 * rebuild.
 */
namespace brariZa
{
    /// <summary>
    /// The library's string table. Members named by a hash hold hidden strings and stay empty;
    /// members whose name spells their text hold that text.
    /// </summary>
    internal static class Chars
    {
        public const string _76118c4331a1eb05d = "";
        public const string _76118c64353623d9a = "";
        public const string _76118c687d1b8a425 = "";
        public const string _7619622481a79 = "";
        public const string _7619627adf16f = "";
        public const string _7619627e27e3c = "";
        public const string _7619d80a4bfa4 = "";
        public const string _7619d80cc30be = "";
        public const string _7619d80fc4c60 = "";
        public const string _7619d828e8ca5 = "";
        public const string _7619d833147b9 = "";
        public const string _7619d83c0481a = "";
        public const string _7619d8596519 = "";
        public const string _7619d85b46bd2 = "";
        public const string _7619d8de2c28d = "";

        public const string htmlApplicationFilename = "ApplicationFilename";
        public const string htmlApplicationKey = "ApplicationKey";
        /// <summary>
        /// Its name does not spell its text: the value is a colon followed by a single space.
        /// </summary>
        public const string htmlColonSpace = ": ";
        public const string htmlPOST = "POST";
        public const string htmlSOFTWARE = "SOFTWARE";
        public const string htmlWM_IS_ZOOMING = "WM_IS_ZOOMING";
        public const string htmlWM_START_ZOOMING = "WM_START_ZOOMING";
        public const string htmlWM_STOP_ZOOMING = "WM_STOP_ZOOMING";
        public const string htmlWebRequestTimer = "WebRequestTimer";
        public const string htmlconfiguration = "configuration";
        public const string htmlerror = "error";
        public const string htmllocation_fault = "location_fault";
        /// <summary>
        /// Unlike its neighbours this holds a file name with its extension, so the dot in the text
        /// appears as an underscore in the name.
        /// </summary>
        public const string htmlmcSettings_xml = "mcSettings.xml";
        public const string htmlmcWebRequestCallbackException = "mcWebRequestCallbackException";
        public const string htmlmcWebRequestFinal = "mcWebRequestFinal";
    }
}
