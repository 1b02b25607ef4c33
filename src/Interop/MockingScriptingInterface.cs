/*
 * Implements IUXHtmlProcessor for standalone browser runs. Events and messages go to the console,
 * and the layout comes from built-in JSON or a local override file. The designer fields and the
 * Harmony session are read from and written to SharedHelpers statics. File dialogs return an empty
 * result, and sample files are read straight from the collateral folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrateVia.Enums;
using BrateVia.Helpers;
using BrateVia.Interfaces;
using BrateVia.Models;
using BrateVia.Models.Interop;
using BrateVia.Models.Other;
using BrateVia.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BrateVia.Interop
{
    public class MockingScriptingInterface : IUXHtmlProcessor
    {
        public MockingScriptingInterface() :base() 
        {

        }

        /// <summary>
        /// Only a null or empty ModelId is accepted; any other value throws
        /// NotImplementedException.
        /// </summary>
        public object GetModel(string ModelId)
        {

            try
            {
                if (!string.IsNullOrEmpty(ModelId))
                {
                    throw new NotImplementedException("Get Model in Standalone browser mode does not support an input ModelId.");
                }
                StringBuilder strbJson = new StringBuilder();

                // Default layout: a main toolbar with two empty columns at alignment 0 and 1,
                // followed by three content columns with index 0 to 2, all with no widgets.
                strbJson.Append("{");
                strbJson.Append("\"MainToolbar\": {");
                    strbJson.Append("\"Columns\": [ {");
                    strbJson.Append("        \"Id\": \"e0df3fa0-7be8-45f9-e63c-f36eefcedd53\",");
                    strbJson.Append("        \"Alignment\": 0,");
                    strbJson.Append("        \"Index\": 0,");
                    strbJson.Append("        \"Widgets\": [],");
                    strbJson.Append("        \"TypeName\": \"Column\"");
                    strbJson.Append("   }, { ");
                    strbJson.Append("        \"Id\": \"d0df3fa0-7be8-45f9-e63c-f36eefcedd53\",");
                    strbJson.Append("        \"Alignment\": 1,");
                    strbJson.Append("        \"Index\": 1,");
                    strbJson.Append("        \"Widgets\": [],");
                    strbJson.Append("        \"TypeName\": \"Column\"");
                    strbJson.Append("    } ] },");
                strbJson.Append("\"Columns\": [ ");
                strbJson.Append("    {");
                strbJson.Append("        \"PrimaryStyle\": 0,");
                strbJson.Append("        \"ResponsiveStyle\": 3,");
                strbJson.Append("        \"Widgets\": [");
                strbJson.Append("        ],");
                strbJson.Append("        \"Index\": 0,");
                strbJson.Append("        \"TypeName\": \"Column\"");
                strbJson.Append("    },");
                strbJson.Append("    {");
                strbJson.Append("        \"PrimaryStyle\": 0,");
                strbJson.Append("        \"ResponsiveStyle\": 3,");
                strbJson.Append("        \"Widgets\": [");
                strbJson.Append("        ],");
                strbJson.Append("        \"Index\": 1,");
                strbJson.Append("        \"TypeName\": \"Column\"");
                strbJson.Append("    },");
                strbJson.Append("    {");
                strbJson.Append("        \"PrimaryStyle\": 0,");
                strbJson.Append("        \"ResponsiveStyle\": 3,");
                strbJson.Append("        \"Widgets\": [");
                strbJson.Append("        ],");
                strbJson.Append("        \"Index\": 2,");
                strbJson.Append("        \"TypeName\": \"Column\"");
                strbJson.Append("    }");
                strbJson.Append("] }");

                string mainJson = strbJson.ToString();

                // When a JSON file exists at this fixed local path, its contents replace the
                // default layout entirely, and they must still deserialize to MainLayout.
                if (File.Exists(@"c:\temp\UX_APP_ARSPENLZ.JSON")) 
                {
                    mainJson = File.ReadAllText(@"c:\temp\UX_APP_ARSPENLZ.JSON");
                }

                SerializationHelper serializationHelper = new SerializationHelper();
                return serializationHelper.Deserialize<MainLayout>(mainJson);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error - " + ex.Message);
                // throw; keeps the original stack trace after the message has been written to the
                // console.
                throw;
            }
        }

        public void HandleEventTriggered(InputDataModel eventData)
        {
            // Only AdditionalField1 is written out; the event is not passed on anywhere else.
            Console.WriteLine("EVENT: " + eventData.AdditionalField1 + " triggered in framework.");
        }

        public void LogMessage(string Message)
        {
            Console.WriteLine(Message);
        }

        public string GetVisualDesignerFields()
        {
            return SharedHelpers.AvailableFieldsXml;
        }

        /// <summary>
        /// Returns an empty FileModel without showing any dialog, whatever DialogType is.
        /// </summary>
        public FileModel OpenFileDialog(FileDialogFilterType DialogType = FileDialogFilterType.Images)
        {
            Console.WriteLine("OpenFileDialog");
            return new FileModel();
        }

        /// <summary>
        /// SYSPROInstance is ignored, and Filename is joined to CollateralFolderPath by plain
        /// concatenation, so that folder path needs its own trailing separator.
        /// </summary>
        public string RetrieveSamplesFile(string SYSPROInstance, string Filename)
        {
            return File.ReadAllText(SharedHelpers.CollateralFolderPath + Filename);
        }
         
        /// <summary>
        /// Both session methods use the single static SharedHelpers.HarmonySession, so every
        /// HarmonyCommunication built on this interface sees the same session.
        /// </summary>
        public string GetHarmonySession()
        {
           return SharedHelpers.HarmonySession;
        }

        public void SetHarmonySession(string Session) 
        {
            SharedHelpers.HarmonySession = Session;
        }
    }
}
