using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrateVia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BrateVia.Serialization
{
    /// <summary>
    /// Wraps one JsonSerializer with default settings, plus conversions between JSON and XML.
    /// </summary>
    public class SerializationHelper
    {

        #region Private Members
        private JsonSerializer serializer;
        #endregion

        public SerializationHelper()
        {
            this.serializer = new JsonSerializer();
        }

        #region Serialize Methods

        /// <summary>
        /// Convert the passed in model into a JSON string.
        /// </summary>
        /// <param name="ModelIn">The model to be converted to a JSON string.</param>
        /// <returns></returns>
        public string Serialize(object ModelIn)
        {
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                // A string input comes out quoted, so abc becomes "abc".
                serializer.Serialize(sw, ModelIn);
                sw.Close();
                return sb.ToString();
            }
        }
        #endregion

        #region Deserialize Methods

        /// <summary>
        /// Convert the passed in JSON string to a JObject.
        /// </summary>
        /// <param name="RawText">The JSON text to be converted.</param>
        /// <returns></returns>
        public JObject Deserialize(string RawText)
        {
            using (StringReader reader = new StringReader(RawText))
            {
                using (JsonReader o = new JsonTextReader(reader))
                {
                    // The text must be a JSON object at the top level; an array or scalar throws.
                    return JObject.Load(o);
                }
            }
        }

        /// <summary>
        /// Convert the passed in JSON string to a particular type (passed in as type T).
        /// </summary>
        /// <typeparam name="T">The class type to convert the passed in JSON to.</typeparam>
        /// <param name="RawText">The raw JSON to be converted.</param>
        /// <returns></returns>
        public T Deserialize<T>(string RawText)
        {
            // With T as string this unquotes a JSON string, turning "\"abc\"" into abc.
            using (StringReader reader = new StringReader(RawText))
            {
                using (JsonReader o = new JsonTextReader(reader))
                {
                    // Only a request for exactly Widget is polymorphic; asking for a subclass
                    // directly deserializes that type.
                    if (typeof(T) == typeof(Widget))
                    {
                        JObject jo = JObject.Load(o);
                        string typeName = (string)jo["TypeName"];
                        T tReturn = default(T);
                        try
                        {                           
                            // The name is not assembly-qualified, so it must be a class in the
                            // BrateVia.Models namespace that this lookup can reach. It must match
                            // case, e.g. "ButtonWidget".
                            Type t = Type.GetType("BrateVia.Models." + typeName);
                            // A missing or unknown TypeName, or a type that is not a Widget, makes
                            // this conversion fail and end in the catch.
                            tReturn = (T)jo.ToObject(t, serializer);
                        }
                        catch (Exception)
                        {
                            //  if the conversion to the actual type specified failed, 
                            //  convert it to a lower-level model using type T.
                            tReturn = jo.ToObject<T>(serializer);
                        }

                        return tReturn;
                    }
                    else
                    {
                        return serializer.Deserialize<T>(o);
                    }
                }
            }
        }

        public XDocument ParseXmlIn(string RawXml)
        {
            // Escapes the bare ampersands only; entities that are already escaped are kept.
            RawXml = System.Text.RegularExpressions.Regex.Replace(RawXml, "&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9A-Fa-f]+);)", "&amp;");
            return XDocument.Parse(RawXml);
        }

        #endregion

        #region Conversion Methods

        /// <summary>
        /// Convert a payload from JSON to XML.
        /// </summary>
        /// <param name="RawJson">The working JSON to be converted.</param>
        /// <param name="RootName">The name to be given to the root of the converted XML.</param>
        /// <returns></returns>
        public string ConvertJSONToXml(string RawJson, string RootName = "")
        {
            string sReturn = string.Empty;

            if (!string.IsNullOrEmpty(RootName))
            {
                // With a root name the JSON object may have several top-level properties. Without
                // one it must have exactly one, which becomes the root element.
                sReturn = JsonConvert.DeserializeXNode(RawJson, RootName).ToString();
            }
            else
            {
                sReturn = JsonConvert.DeserializeXNode(RawJson).ToString();
            }


            return sReturn;
        }

        /// <summary>
        /// Convert a payload from JSON to an XElement.
        /// </summary>
        /// <param name="RawJson">The working JSON to be converted.</param>
        /// <param name="RootName">The name to be given to the root of the converted XML.</param>
        /// <returns></returns>
        public XDocument ConvertJSONToXElement(string RawJson, string RootName = "")
        {
            XDocument sReturn;

            if (!string.IsNullOrEmpty(RootName))
            {
                // The same root rules apply as in ConvertJSONToXml.
                sReturn = JsonConvert.DeserializeXNode(RawJson, RootName);
            }
            else
            {
                sReturn = JsonConvert.DeserializeXNode(RawJson);
            }


            return sReturn;
        }

        /// <summary>
        /// Convert a payload from XML to JSON.
        /// </summary>
        /// <param name="RawXml">The working XML to be converted.</param>
        /// <param name="ConvertImages">If the method should convert images to the SYSPROXCFRESTServices link.</param>
        /// <param name="ConvertDataForBind">If the method should convert image names and colors to root correct values.</param>
        /// <returns></returns>
        public string ConvertXmlToJSON(string RawXml, bool ConvertImages = false, bool ConvertDataForBind = false, bool AddHarmonyCards = false)
        {
            var XmlDoc = ParseXmlIn(RawXml);
            return ConvertXmlToJSON(XmlDoc, ConvertImages, ConvertDataForBind, AddHarmonyCards);
        }

        /// <summary>
        /// Convert a payload from XML to JSON.
        /// </summary>
        /// <param name="XmlDoc">The working XML to be converted.</param>
        /// <param name="ConvertImages">If the method should convert images to the SYSPROXCFRESTServices link.</param>
        /// <param name="ConvertDataForBind">If the method should convert image names and colors to root correct values.</param>
        /// <returns></returns>
        public string ConvertXmlToJSON(XDocument XmlDoc, bool ConvertImages = false, bool ConvertDataForBind = false, bool AddHarmonyCards = false)
        {
            if (ConvertImages)
            {
                foreach (XElement element in XmlDoc.Descendants("Image"))
                {
                    // convert the image1 node to the compname/GetImage?FileName=imagename
                    element.Value = Helpers.SharedHelpers.SYSPROWCFRESTServiceAddress + "/GetImage?FileName=" + Uri.EscapeDataString(element.Value);
                }
            }

            if (ConvertDataForBind)
            {
                // DataType "I" marks an image field; the sibling Value becomes its image URL.
                foreach (XElement element in XmlDoc.Descendants("DataType").Where(item => item.Value == "I"))
                {

                    if (element.Parent != null && element.Parent.Element("Value") != null)
                    {
                         
                        element.Parent.Element("Value").Value = Helpers.SharedHelpers.SYSPROWCFRESTServiceAddress + "/GetImage?FileName=" + Uri.EscapeDataString(element.Parent.Element("Value").Value);
                    }
                }

                // Replace any color values in the output with the color in HTML
                foreach (XElement element in XmlDoc.Descendants("ValueColor"))
                {
                    int r = 0;
                    int g = 0;
                    int b = 0;

                    // Colors are nine decimal digits in RRRGGGBBB order, e.g. "255000128" gives
                    // "#FF0080". Each part must be within 0 to 255, because FromArgb throws for
                    // values such as 300.
                    if (element.Value.Length == 9)
                    {
                        string R = element.Value.Substring(0, 3);
                        string G = element.Value.Substring(3, 3);
                        string B = element.Value.Substring(6, 3);

                        if (int.TryParse(R, out r) && int.TryParse(G, out g) && int.TryParse(B, out b))
                        {
                            element.Value = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(r, g, b));
                        }
                    }
                }

                // Replace any color values in the output with the color in HTML
                foreach (XElement element in XmlDoc.Descendants("IconColor"))
                {
                    int r = 0;
                    int g = 0;
                    int b = 0;

                    // Uses the same nine-digit RRRGGGBBB format as ValueColor.
                    if (element.Value.Length == 9)
                    {
                        string R = element.Value.Substring(0, 3);
                        string G = element.Value.Substring(3, 3);
                        string B = element.Value.Substring(6, 3);

                        if (int.TryParse(R, out r) && int.TryParse(G, out g) && int.TryParse(B, out b))
                        {
                            element.Value = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(r, g, b));
                        }
                    }
                }
            }

            // The cards are added only when Harmony is enabled, the caller asks for them and a
            // CardsAvailable node exists. They are inserted after the first such node.
            if (Helpers.SharedHelpers.HarmonyEnabled && AddHarmonyCards && XmlDoc.Descendants("CardsAvailable").Count() > 0)
            {
                Interop.SYSPROCommunication interop = new Interop.SYSPROCommunication();
                var cardsAvailableElement = interop.GetHarmonyWidgetsList("");
                XmlDoc.Descendants("CardsAvailable").First().AddAfterSelf(cardsAvailableElement);
            }

            // The root element's name becomes the single top-level JSON property.
            return JsonConvert.SerializeXNode(XmlDoc.Root);
        }

        /// <summary>
        /// Convert a payload from XML to JSON, converting the nodes from sibling to child nodes for binding.
        /// </summary>
        /// <param name="RawXml">The working XML to be converted.</param>
        /// <returns></returns>
        public string ConvertXmlToJSONAndCategorize(string RawXml)
        {
            var XmlDoc = ParseXmlIn(RawXml);

            // Regrouping must happen before conversion, because the JSON mirrors the nesting.
            AddCategoryParents(ref XmlDoc);

            return ConvertXmlToJSON(XmlDoc, false, false, true);
        }

        // Note: Collections included are based on rigid schema, including any names not required in REST may cause failure.
        private static readonly string[] ExcludedCategoryNodes = {
            "SYSPROKeyData", "CardsAvailable", "LinksAvailable",
            "TilesAvailable", "ToolbarActions", "HarmonyWidgetsAvailable",
            "GridLists"
        };

        /// <summary>
        /// Convert the metadata of the business objects from a flat listing to a sorted and nested list.
        /// </summary>
        /// <param name="XmlIn">The XML to be converted.</param>
        private void AddCategoryParents(ref XDocument XmlIn)
        {
            // The root must be named Fields; any other root leaves rootNode null.
            var rootNode = XmlIn.Element("Fields");
            // A snapshot is taken because the loop removes and adds children. The new EntryFields
            // and DisplayFields containers are not in it, so they are never reprocessed.
            var childNodes = rootNode.Elements().ToList();

            XElement entryFields = null;
            XElement regularFields = null;

            foreach (var element in childNodes)
            {

                // The node is not one of the excluded parents, handle it.
                if (!ExcludedCategoryNodes.Contains(element.Name.ToString()))
                {

                    // Every field outside the excluded collections must have a Category child.
                    var category = element.Element("Category").Value;
                    // Turns the category into a valid element name, e.g. "Sales Orders" becomes
                    // Sales_Orders. Fields with equal categories share one node.
                    category = System.Xml.XmlConvert.EncodeLocalName(category.Replace(" ", "_"));

                    // Detached first; adding an element that still has a parent would copy it and
                    // leave the original in place.
                    element.Remove();

                    // Only an exact "true" counts as an entry field; everything else is grouped
                    // under DisplayFields.
                    if (element.Element("EntryField") != null && element.Element("EntryField").Value == "true")
                    {
                        // Containers are created lazily, so a document without entry fields gets
                        // no EntryFields node.
                        if (entryFields == null)
                        {
                            entryFields = new XElement("EntryFields");
                            rootNode.Add(entryFields);
                        }

                        if (entryFields.Element(category) == null)
                        {
                            var element2 = new XElement(category);
                            entryFields.Add(element2);
                        }
                        entryFields.Element(category).Add(element);
                    }
                    else
                    {
                        if (regularFields == null)
                        {
                            regularFields = new XElement("DisplayFields");
                            rootNode.Add(regularFields);
                        }

                        if (regularFields.Element(category) == null)
                        {
                            var element2 = new XElement(category);
                            regularFields.Add(element2);
                        }
                        regularFields.Element(category).Add(element);
                    }

                }

                // Tiles stay under TilesAvailable but are grouped by category.
                if (element.Name == "TilesAvailable")
                {
                    // A snapshot is taken because tiles are moved while the loop runs.
                    var tiles = element.Elements("Tile").ToList();
                    foreach (var tile in tiles)
                    {
                        var sCaption = tile.Element("Category").Value;
                        // Every non-alphanumeric character becomes an underscore, and a leading
                        // digit is then encoded. "3D Tiles" gives _x0033_D_Tiles.
                        sCaption = System.Xml.XmlConvert.EncodeLocalName(System.Text.RegularExpressions.Regex.Replace(sCaption, "[^A-Za-z0-9]", "_"));
                        tile.Remove();

                        if (element.Element(sCaption) == null)
                        {
                            var element2 = new XElement(sCaption);
                            element.Add(element2);
                        }
                        element.Element(sCaption).Add(tile);
                    }
                }
            }


        }
        #endregion
    }
}
