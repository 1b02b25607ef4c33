/*
 * Reads a Column from JSON by hand. It copies each known property only when its key is present and
 * then deserializes every element of the Widgets array into the Widget subclass named by that
 * element's TypeName. When that typed conversion throws, the element falls back to a plain Widget.
 * Writing is switched off, so Json.NET serializes a Column in its default way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrateVia.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateVia.Conversion
{
    public class ColumnWidgetsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Column));
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            Column cd = new Column();
            // An absent key leaves the Column's own default in place. A present key whose value
            // can't be cast throws out of ReadJson.
            if (jo["Id"] != null)
                cd.Id = (Guid)jo["Id"];
            if (jo["Index"] != null)
                cd.Index = (int)jo["Index"];
            if (jo["TypeName"] != null)
                cd.TypeName = (string)jo["TypeName"];
            if (jo["PrimaryStyle"] != null)
                cd.PrimaryStyle = (int)jo["PrimaryStyle"];
            // Enum fields are read as integers, so the JSON must hold numbers. For example,
            // Alignment 1 becomes AlignmentStyles.Right.
            if (jo["Alignment"] != null)
                cd.Alignment = (Enums.AlignmentStyles)((int)jo["Alignment"]);
            if (jo["ResponsiveStyle"] != null)
                cd.ResponsiveStyle = (Enums.ResponsiveStyles)((int)jo["ResponsiveStyle"]);

            if (jo["Widgets"] != null)
            {
                // Cast<JObject> throws if any array element is not a JSON object.
                List<JObject> Widgets = jo["Widgets"].Cast<JObject>().ToList();

                foreach (JObject wdg in Widgets)
                {
                    String Widgettype = (String)wdg["TypeName"];
                    Widget wd = null;
                    // Any exception from the lookup or the typed conversion, including a TypeName
                    // that names no type, lands in the catch.
                    try
                    {
                        // The type name is built as "BrateVia.Models." plus TypeName, so a Models
                        // subclass must keep its class name.
                        Type FormType = Type.GetType("BrateVia.Models." + Widgettype);
                        wd = (Widget)wdg.ToObject(FormType, serializer);  
                    }
                    catch (Exception ex)
                    {
                        wd = wdg.ToObject<Widget>(serializer);
                    }

                    // Widgets are added in array order. This relies on Column's constructor having
                    // created the list.
                    cd.Widgets.Add(wd);
                }

            }
            
            return cd;
        }

        /// <summary>
        /// With CanWrite false, Json.NET never calls WriteJson and writes Column itself.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
