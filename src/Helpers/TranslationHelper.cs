/*
 * Translates user-facing text through a sysproreportingservices object held in static state for
 * the whole process. LoadTranslation must run first: it creates the service once and loads a
 * language, and only after that does GetTranslatedText send text to the service; before it, and
 * whenever mocking or TranslationEnabled is off, text comes back unchanged. ParseAndTranslate
 * scans HTML for spans wrapped in "|-" and "-|" and replaces each with its translation through
 * GetTranslatedText.
 */
using sysproreportingservices;
using System;
using System.Collections.Generic;
using System.Web;
namespace BrateVia.Helpers
{
    public static class TranslationHelper
    {
        private static sysproreportingservices.sysproreportingservices sysproComms = null;

        // do we have the full dictionary loaded
        private static bool TranslationIsLoaded = false;
        /// <summary>
        /// When set to false, LoadTranslation does nothing and GetTranslatedText returns its input
        /// as is.
        /// </summary>
        public static bool TranslationEnabled = true;

        public static void LoadTranslation(string Language)
        {
            if (!SharedHelpers.IsMocking && TranslationEnabled)
            {
                // The language only matters on the first successful load; later calls with another
                // language are ignored because the flag stays true.
                if (!TranslationIsLoaded)
                {
                    sysproComms = new sysproreportingservices.sysproreportingservicesClass();
                    sysproComms.LoadTranslation(Language);

                    TranslationIsLoaded = true;
                }
            }
        }

        public static void AddTextToTranslate(string TextIn)
        {
            if (string.IsNullOrEmpty(TextIn))
            {   // ignore
            }
        }

        public static Dictionary<string, string> TranslateAll()
        {
            try
            {
                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static string GetTranslatedText(string UntranslatedText)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(UntranslatedText) || !TranslationEnabled)
                {   // leave alone
                    return UntranslatedText;
                }
                else
                {
                    // Calling this before LoadTranslation does not fail; the flag is still false,
                    // so the text is returned untranslated.
                    if (!SharedHelpers.IsMocking && TranslationIsLoaded)
                    {
                        if (sysproComms == null)
                        {
                            throw new Exception("GetTranslatedText was called before loading the translation dictionary.");
                        }
                        else
                        {
                            return sysproComms.Translate(UntranslatedText);
                        }
                    }
                    else
                    {
                        return UntranslatedText;
                    }

                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static string ParseAndTranslate(string HtmlIn)
        {
            try
            {
                const string START_TEXT = "|-";
                const string END_TEXT = "-|";

                string Results = HtmlIn;
                // Both searches start from the beginning, so if the first "-|" comes before the
                // first "|-", the loop ends and any later marked spans are left as they are.
                int PositionStart = Results.IndexOf(START_TEXT);
                int PositionEnd = Results.IndexOf(END_TEXT);
                while ((PositionStart >= 0) && (PositionEnd >= 0) && (PositionEnd > PositionStart))
                {
                    // For "a |-Hi-| b", PositionStart is 2 and PositionEnd is 6, so the substring
                    // starts at 4 with length 6 - 2 - 2 = 2, giving "Hi".
                    string UntranslatedText = Results.Substring(PositionStart + START_TEXT.Length, PositionEnd - PositionStart - START_TEXT.Length);
                    string TranslatedText = GetTranslatedText(UntranslatedText);
                    if (PositionEnd > PositionStart)
                    {   // found one and has both brackets
                        // Removing the markers from the translated text keeps the loop from
                        // finding them again in the result, which would make it translate the same
                        // text over and over.
                        TranslatedText = TranslatedText.Replace(END_TEXT, "");
                        TranslatedText = TranslatedText.Replace(START_TEXT, "");
                    }
                    // Replace changes every copy of the same marked span at once, so repeated
                    // phrases are translated in one pass.
                    Results = Results.Replace((START_TEXT + UntranslatedText + END_TEXT), TranslatedText);
                    PositionStart = Results.IndexOf(START_TEXT);
                    PositionEnd = Results.IndexOf(END_TEXT);
                }

                return Results;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

    }
}
