namespace BrateVia.Models.Interop
{
    /// <summary>
    /// This is the model that is sent to C# via webapi.
    /// </summary>
    public class DataInBindModel
    {
        public string Application { get; set; }

        public string ComponentName { get; set; }

        /// <summary>
        /// This lets us know what action to preform , values coming in will be 'Render' and 'SetData' so far.
        /// </summary>
        public string BindInstruction { get; set; }

        /// <summary>
        /// This is a json string related to the component's specifications for integration or JXON model instantiation. 
        /// This model 'practically' contains the default values for the component to render or fill in a list of row values.
        /// </summary>
        public string DataIn { get; set; }
    }

    /// <summary>
    /// This is a model that is the POST information sent to C# webapi to retrieve the card data.
    /// </summary>
    public class InputDataModel
    {
        public string Operation { get; set; }

        public string Application { get; set; }

        /// <summary>
        /// This is the primary key field , normally ' xxxxxxxOrderNo ' etc.., this should equate to JSON in the filter.
        /// </summary>
        public string KeyField { get; set; }

        /// <summary>
        /// This is the value of the primary key.
        /// </summary>
        public string KeyFieldValue { get; set; }

        public string FinalParameter { get; set; }

        public string AdditionalField1 { get; set; }

        public string AdditionalField2 { get; set; }

        public string AdditionalField3 { get; set; }

        public string AdditionalField4 { get; set; }

        /// <summary>
        /// Sent back unchanged in OutputDataModel.CallbackIndex, so the client can match each
        /// response to its request.
        /// </summary>
        public string CallbackIndex { get; set; }

        public string CallbackMethod { get; set; }
    }
}
