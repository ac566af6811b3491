namespace SimplePolygraphy.Code.StateManagment
{
    //структура для хранения данные о процессе копирования состояний
    public struct CopyFromStruct
    {
        public string UserId;
        public string StateId;

        public CopyFromStruct(string userId, string stateId) 
        {
            UserId = userId;
            StateId = stateId;
        }
    }
}
