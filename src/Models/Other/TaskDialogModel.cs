/*
 * Flattens a PopupDialog into display strings: the colors become CSS class names through extension
 * methods, and the title, instruction, content and main icon name are copied.
 */
using BrateVia.Helpers;

namespace BrateVia.Models.Other
{
    /// <summary>
    /// This was the model used to display the popup dialog.
    /// </summary>
    public class TaskDialogModel
    {
        public TaskDialogModel(PopupDialog ModelIn)
        {
            BackgroundColor = ModelIn.BackgroundColor.ToCSSClass();

            // Uses the alternate CSS class, unlike the background color; a null MainIcon would
            // throw here.
            IconColor = ModelIn.MainIcon.Color.ToAlternateCSSClass();

            Title = ModelIn.Title;
            MainInstruction = ModelIn.MainInstruction;
            Content = ModelIn.Content;
            Icon = ModelIn.MainIcon.Name;
        }

        public string BackgroundColor { get; set; }

        public string IconColor { get; set; }

        public string Title { get; set; }

        public string MainInstruction { get; set; }

        public string Content { get; set; }

        public string Icon { get; set; }
    }
}
