using BrateVia.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateVia.Models.Other
{
    /// <summary>
    /// This model is returned from a popup dialog , it has the ButtonId clicked , the option id selected and whether the checkbox is
    /// checked.
    /// This model is used on PopupDialog postback and call to C# will fill out this model with the user's response to the dialog.
    /// Please call this model ' PopupDialogResponse' on the dialog's PostBack.
    /// </summary>
    public class PopupDialogOutputModel
    {
        public string ButtonIdClicked { get; set; }

        public string OptionIdSelected { get; set; }

        public bool CheckBoxChecked { get; set; }
    }

    /// <summary>
    /// This is tied to the Designer so that we know which WebAPI function to evaluate to determine if the designer button
    /// should be enabled.
    /// </summary>
    public class EnabledModel
    {
        public EnabledModel()
        {

        }

        /// <summary>
        /// Parameter1 is a comma-separated list of field names, and empty entries are dropped; for
        /// example "A,,B" gives [A, B]. Enable is true only when Parameter2 is "true" in any letter
        /// case.
        /// </summary>
        public EnabledModel(string Parameter1,string Parameter2)
        {
            Enable = false;
            if (!String.IsNullOrEmpty(Parameter2))
            {
                if (Parameter2.ToLower() == "true")
                {
                    Enable = true;
                }
            }

            FieldNames = new List<string>();

            if (!String.IsNullOrEmpty(Parameter1))
            {
                string[] Names = Parameter1.Split(',');

                foreach (string StrA in Names)
                {
                    if (!String.IsNullOrEmpty(StrA))
                    {
                        FieldNames.Add(StrA);
                    }
                }
            }
        }

        public bool Enable { get; set; }

        public List<string> FieldNames { get; set; }
    }

    public class FieldValueModel
    {
        /// <summary>
        /// A path like "SOPop.OrderNo" gives parent SOPop, field OrderNo and property Value.
        /// "SOPop.OrderNo.Caption" sets the property to Caption, and any segments after the third
        /// are ignored.
        /// </summary>
        public FieldValueModel(string FullFieldPath,string FieldValue)
        {
            Value = FieldValue;

            // A null path throws NullReferenceException here rather than the ArgumentException
            // below.
            string[] Strs = FullFieldPath.Split('.');

            if (Strs.Count() >= 2)
            {
                ParentName = Strs[0];
                FieldName = Strs[1];
            }
            else
            {
                throw new ArgumentException("The Field Path given must contain at least the parent and the field name.");
            }

            if (Strs.Count() > 2)
            {
                PropertyName = Strs[2];
            }

            // An empty third segment, as in "A.B.", also falls back to "Value".
            if (string.IsNullOrEmpty(PropertyName))
            {
                PropertyName = "Value";
            }
        }

        public string ParentName { get; set; }

        public string FieldName { get; set; }

        public string PropertyName { get; set; }

        public string Value { get; set; }
    }

    public class FileModel
    {
        public string FilePath { get; set; }

        public string FileExt { get; set; }

        public string FileBase64 { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class GridDataModel
    {
        public string FieldName { get; set; }

        public string GridData { get; set; }

        public bool IsAppend { get; set; }
    }

    [Serializable]
    public class IconModel
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }

    [Serializable]
    public class IconCategory : IconModel
    {
        public IconCategory()
        {
            items = new List<IconModel>();
        }

        public List<IconModel> items { get; set; }
    }
}
