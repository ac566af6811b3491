namespace SimplePolygraphy.Code.StateManagment
{
    /// <summary>
    /// Body of StatesController.PostState: where the state is copied from, and whether an existing state is overwritten
    /// </summary>
    public class DtoCopyStateParams
    {
        public CopyFromStruct CopyFrom;

        public string CopyFromUser;

        public bool Overwrite;
    }
}
