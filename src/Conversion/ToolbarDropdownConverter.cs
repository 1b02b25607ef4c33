/*
 * Reads a ToolbarDropdown from JSON. It copies each present property and deserializes each Widgets
 * element into the Models class named by its TypeName, falling back to a base Widget when that
 * fails. This converter only reads; serialization uses Json.NET's default behaviour.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrateVia.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateVia.Conversion
{
    public class ToolbarDropdownConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(ToolbarDropdown));
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            ToolbarDropdown td = new ToolbarDropdown();
            // Missing keys keep the defaults set by ToolbarDropdown's constructor.
            if (jo["Id"] != null)
                td.Id = (Guid)jo["Id"];
            if (jo["Index"] != null)
                td.Index = (int)jo["Index"];
            if (jo["TypeName"] != null)
                td.TypeName = (string)jo["TypeName"];
            if (jo["Title"] != null)
                td.Title = (string)jo["Title"];
            // This ToObject call passes no serializer, so the caller's settings and converters
            // don't apply to Icon, unlike the widgets below.
            if (jo["Icon"] != null)
                td.Icon = jo["Icon"].ToObject<FieldDetail>();

            if (jo["Widgets"] != null)
            {
                // Any element that is not a JSON object makes this cast throw.
                List<JObject> Widgets = jo["Widgets"].Cast<JObject>().ToList();

                foreach (JObject wdg in Widgets)
                {
                    String Widgettype = (String)wdg["TypeName"];
                    Widget wd = null;
                    try
                    {
                        // Widget subclasses are looked up by their TypeName within BrateVia.Models,
                        // so renaming a model class breaks old layouts.
                        Type FormType = Type.GetType("BrateVia.Models." + Widgettype);
                        wd = (Widget)wdg.ToObject(FormType, serializer);
                    }
                    catch (Exception ex)
                    {
                        wd = wdg.ToObject<Widget>(serializer);
                    }

                    td.Widgets.Add(wd);
                }

            }
            
            return td;
        }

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
