using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.IframeApiModel;

namespace SimplePolygraphy.Code.EditorInit
{
    /// <summary>
    /// Base of the editor initialisation requests (by query string, legacy query parameters or iframe API data)
    /// </summary>
    public abstract class BaseRequestData
    {
    }

    /// <summary>
    /// Editor initialisation by the iframe API: a user, a product definition or saved states, and the config given through the API
    /// </summary>
    public class RequestData : BaseRequestData
    {
        public string UserId;

        public Dictionary<string, object> UserInfo;

        public ProductDefinition ProductDefinition;

        public JObject ConfigFromApi;

        public string[] States;

        public string ExampleName;

        public bool? GalleryOnly;
    }

    /// <summary>
    /// The first initialisation request of an editor, with the largest thumbnail size
    /// </summary>
    public class FirstRequestData : RequestData
    {
        public int? MaxThumbnailWidth;

        public int? MaxThumbnailHeight;

        public FirstRequestData()
        {
        }

        public FirstRequestData(RequestData data, int? maxThumbnailWidth, int? maxThumbnailHeight)
        {
            UserId = data.UserId;
            UserInfo = data.UserInfo;
            ProductDefinition = data.ProductDefinition;
            ConfigFromApi = data.ConfigFromApi;
            States = data.States;
            ExampleName = data.ExampleName;
            GalleryOnly = data.GalleryOnly;
            MaxThumbnailWidth = maxThumbnailWidth;
            MaxThumbnailHeight = maxThumbnailHeight;
        }
    }

    /// <summary>
    /// Update of the user info of a serialized state
    /// </summary>
    public class UpdateUserInfoData
    {
        public string SerializedState;

        public Dictionary<string, object> UserInfo;

        public string UserId;
    }
}
