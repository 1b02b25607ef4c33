/*
 * Pairs output data with a callback index string.
 */
namespace BrateVia.Models.Interop
{
    public class OutputDataModel
    {
        public string OutputData { get; set; }

        public string CallbackIndex { get; set; }
    }
}
