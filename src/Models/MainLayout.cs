/*
 * Models a page layout with columns, a toolbar, help tour text and keyed off-canvas sublayouts,
 * marked serializable. AddColumn appends columns so each keeps its list position as Index. The
 * other methods read the column list to derive a layout name, placeholder columns padding to
 * three, and a comma-joined list of widget component ids.
 */
using System;
using System.Collections.Generic;

namespace BrateVia.Models
{
    [Serializable]
    public class MainLayout : ItemBase
    {
        public string Title { get; set; }
        public Enums.CanvasStyles OffCanvas { get; set; }
        public Toolbar MainToolbar { get; set; }
        public List<Column> Columns { get; set; }
        public string HelpTourContent { get; set; }
        public Dictionary<string,MainLayout> OffCanvasLayouts { get; set; }
        /// <summary>
        /// Index is the count before appending, so columns added only this way get indexes 0, 1, 2
        /// matching their positions.
        /// </summary>
        public void AddColumn(Column columnIn)
        {
            columnIn.Index = Columns.Count;
            Columns.Add(columnIn);
        }

        public MainLayout()
        {
            Columns = new List<Column>();
        }

        /// <summary>
        /// Without a toolbar nothing happens; otherwise it passes whether OffCanvas is nonzero and
        /// whether help tour text exists.
        /// </summary>
        public void LoadDesignerButton(bool IsInAppBuilder)
        {
            if (MainToolbar != null)
            {
                MainToolbar.AddDesignerButton(IsInAppBuilder, OffCanvas != 0, !string.IsNullOrEmpty(HelpTourContent));
            }
        }

        /// <summary>
        /// Counts of 0 or above 3 keep the default "1col". With two columns, only the ExtraSmallSix
        /// and Narrow pairings give a lopsided name; any other pair stays "2colequal".
        /// </summary>
        public string GetResponsiveColumnsName()
        {
            string ret = "1col";
            switch (Columns.Count)
            {
                case 1:
                    ret = "1col";
                    break;
                case 2:
                    ret = "2colequal";
                    if (Columns[0].ResponsiveStyle == Enums.ResponsiveStyles.ExtraSmallFour  && Columns[1].ResponsiveStyle ==Enums.ResponsiveStyles.ExtraSmallFour)
                    {
                        ret = "2colequal";
                    }
                    else if (Columns[0].ResponsiveStyle == Enums.ResponsiveStyles.ExtraSmallSix && Columns[1].ResponsiveStyle ==Enums.ResponsiveStyles.Narrow)
                    {
                        ret = "2colleft";
                    }
                    else if (Columns[0].ResponsiveStyle == Enums.ResponsiveStyles.Narrow && Columns[1].ResponsiveStyle == Enums.ResponsiveStyles.ExtraSmallSix)
                    {
                        ret = "2colright";
                    }

                    break;
                case 3:
                    ret = "3col";
                    break;
            }
            return ret;
        }
        /// <summary>
        /// With one column this returns two new columns with Index 1 and 2; with three or more, an
        /// empty list.
        /// </summary>
        public List<Column> GetDummyColumns()
        {
            var returnList = new List<Column>();
            for (int i = Columns.Count; i < 3; i++)
            {
                Column dummyCol = new Column();
                dummyCol.Index = i;
                returnList.Add(dummyCol);
            }
            return returnList;
        }
        public string GetHarmonyWidgetsList()
        {
            try
            {

            string returnString = "";
            if (Helpers.SharedHelpers.HarmonyEnabled)
            {
                foreach (Column col in Columns)
                {
                    // The foreach casts each element to HarmonyWidget; another type throws, and
                    // the catch returns "". Null entries are skipped and commas go only between
                    // ids, as in "a,b".
                    foreach (HarmonyWidget widget in col.Widgets)
                    {
                        if (widget != null)
                        {
                            if(!string.IsNullOrEmpty(returnString))
                            {
                                returnString += ",";
                            }
                            returnString += widget.ComponentId;
                        }
                    }
                }
            }
            return returnString;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
