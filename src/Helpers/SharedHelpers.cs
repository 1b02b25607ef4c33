using System;
using System.Linq;
using System.Windows.Forms;
using BrateVia.Interop;
using System.Xml.Serialization;
using BrateVia.Models;
using BrateVia.Interfaces;
using BrateVia.Enums;

namespace BrateVia.Helpers
{
    /// <summary>
    /// Process-wide settings in static members; every control instance in the process reads and
    /// writes the same values.
    /// </summary>
    public static class SharedHelpers
    {
        /// <summary>
        /// When true, business object calls read canned reply files instead of reaching the
        /// service.
        /// </summary>
        public static bool IsMocking = false;

        public static bool SilentMode = false;

        public static bool HostedInSYSPRO = true;
        public static bool LogFromConsole = false;

        public static bool HarmonyEnabled = false;

        public static bool DebugMode = false;

        public static bool SYSPROAutomationFlag = false;

        public static bool UsingInitializationService = true;

        public static bool SYSPROInfoLoaded = false;

        /// <summary>
        /// File names are appended directly, so this needs a trailing separator; without one every
        /// joined path fails the collateral root check and is refused.
        /// </summary>
        public static string CollateralFolderPath { set;get; }

        public static string SYSPROXml { get; set; }

        public static string DecimalCharacter { set; get; }

        public static string ThousandSeperator { set; get; }

        public static string DateFormat { set; get; }

        public static string InputMaskEscapeChar { set; get; }

        public static string Charset { set; get; }

        public static string HarmonyAddress { set; get; }

        public static string SYSPROWCFServiceAddress { get; set; }

        public static string SYSPROWCFRESTServiceAddress { get; set; }

        public static string SYSPROOperator { get; set; }

        public static string SYSPROCompany { get; set; }

        public static string SYSPROInstance { get; set; }

        public static string SYSPROLanguage { get; set; }


        public static string AvailableFieldsXml { set; get; }

        public static string SYSPROKeyData { set; get; }

        public static string FusionServiceAddress { set; get; }

        public static string FusionSessionId { set; get; }

        /// <summary>
        /// The static value that is updated within the Harmony Communication instance when the Scripting interface updates the current session.
        /// This property is only used in conj. with the DataBind() function to update the stored procedure call to load data.  HarmonyEnded call and Timer callback use the prop from Scripting interface.
        /// </summary>
        public static string HarmonySession { set; get; }

        /// <summary>
        /// This method creates a date string that soley gets used to communicate to and from business objects.
        /// </summary>
        /// <param name="DateIn"></param>
        /// <returns></returns>
        public static string StandardDateFromString(this DateTime DateIn)
        {
            // The ffffff keeps microseconds and zzzzz prints the offset as hours and minutes:
            // 14:07:09.5 two hours ahead of UTC gives 14:07:09.500000 +02:00.
            return DateIn.ToString("yyyy-MM-dd HH:mm:ss.ffffff zzzzz");
        }
    }
}
