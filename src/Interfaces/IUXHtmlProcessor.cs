/*
 * Contract for the host that serves the HTML processor: model lookup by id, session string
 * storage, event handling, logging and file access. OpenFileDialog uses the Images filter when no
 * type is given.
 */
using BrateVia.Enums;
using BrateVia.Models.Interop;
using BrateVia.Models.Other;


namespace BrateVia.Interfaces
{
    public interface IUXHtmlProcessor
    {
        object GetModel(string ModelId);

        string GetVisualDesignerFields();

        string GetHarmonySession();

        void SetHarmonySession(string Session);

        void HandleEventTriggered(InputDataModel eventData);

        void LogMessage(string Message);

        FileModel OpenFileDialog(FileDialogFilterType DialogType = FileDialogFilterType.Images);

        string RetrieveSamplesFile(string SYSPROInstance, string Filename);
    }
}
