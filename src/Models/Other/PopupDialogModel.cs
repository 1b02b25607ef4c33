/*
 * Builds a popup dialog's display model from a full PopupDialog by copying its title and buttons
 * and rendering its HTML content through the helper.
 */
using BrateVia.Helpers;
using BrateVia.Models.Interop;
using System.Collections.Generic;

namespace BrateVia.Models.Other
{
    /// <summary>
    /// This is the model for the popup dialog widget.
    /// </summary>
    public class PopupDialogModel : ModelWithHtmlContent
    {

        public PopupDialogModel()
        {

        }

        public PopupDialogModel(PopupDialog FullDialog)
        {
            Title = FullDialog.Title;
            HtmlContent = HtmlGenerationHelpers.RenderPopupDialog(FullDialog,false,false);

            // The button list is shared with the source dialog, not copied.
            Buttons = FullDialog.Buttons;
        }


        public string Title { get; set; }

        public List<BasicButtonModel> Buttons { get; set; }
    }
}
