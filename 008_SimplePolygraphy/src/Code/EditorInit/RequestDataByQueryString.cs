namespace SimplePolygraphy.Code.EditorInit
{
    /// <summary>
    /// Для инициализации редактора через query-параметры
    /// </summary>
    public class RequestDataByQueryString : BaseRequestData
    {
        /// <summary>
        /// Query строка
        /// Значение не отформатировано 
        /// </summary>
        /// Пример:
        /// width=200&height=200&...
        public string QueryString;

        public RequestDataByQueryString(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class LegacyRequestData : BaseRequestData
    {
        /// <summary>
        /// Строка с параметрами для совместимости, выглядит так:
        /// width=200&height=100&...
        /// </summary>
        public string QueryParameters;

        public LegacyRequestData(string queryParams)
        {
            this.QueryParameters = queryParams;
        }
    }

    /// <summary>
    /// Для инициализации через URL-запрос
    /// </summary>
    public class LegacyFirstRequestData : LegacyRequestData
    {
        /// <summary>
        /// Максимальная ширина превью
        /// </summary>
        public int? MaxThumbnailWidth;
        /// <summary>
        /// Максимальная высота превью
        /// </summary>
        public int? MaxThumbnailHeight;

        public LegacyFirstRequestData(string queryString, int? maxThumbnailWidth, int? maxThumbnailHeight): base (queryString)
        {
            MaxThumbnailWidth = maxThumbnailWidth;
            MaxThumbnailHeight = maxThumbnailHeight;
        }
    }

    /// <summary>
    /// Для инициализации редактора через GET-запрос
    /// </summary>
    public class FirstRequestDataByQueryString : RequestDataByQueryString
    {
        /// <summary>
        /// Максимальная ширина превью
        /// </summary>
        public int? MaxThumbnailWidth;
        /// <summary>
        /// Максимальная высота превью
        /// </summary>
        public int? MaxThumbnailHeight;

        public FirstRequestDataByQueryString(string queryString, int? maxThumbnailWidth, int? maxThumbnailHeight): base (queryString)
        {
            MaxThumbnailWidth = maxThumbnailWidth;
            MaxThumbnailHeight = maxThumbnailHeight;
        }
    }
}
