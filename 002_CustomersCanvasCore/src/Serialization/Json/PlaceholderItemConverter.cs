/*
 * Writes and reads PlaceholderItem JSON, handling its nested content item and its top and bottom
 * frame lists by hand. On writing, the placeholder and each nested item are serialized with
 * default handling, and a "$type" property taken from the object's Type is added to the
 * placeholder and its content. On reading, those nested parts are taken out of the JObject and
 * cleared. Each part is built as the class named by its "$type" inside Item's namespace. The rest
 * becomes the PlaceholderItem, and the parts are then attached to it. Both directions remove this
 * converter during the work and re-add it in finally.
 */
using System;
using System.Collections.Generic;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PlaceholderItemConverter : JsonConverter
    {
        /// <summary>
        /// "$type" holds a short class name. Reading prefixes it with Item's namespace, so a value
        /// such as "Foo" is resolved as that namespace's Foo.
        /// </summary>
        private const string _typePropertyName = "$type";
        private const string _contentPropertyName = "content";
        private const string _topFramesPropertyName = "topFrames";
        private const string _bottomFramesPropertyName = "bottomFrames";
        private const string _borderWidthPropertyName = "borderWidth";
        private const string _isStubContentPropertyName = "isStubContent";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Without this removal, JObject.FromObject would hand the placeholder straight back to
            // this converter.
            serializer.Converters.Remove(this);
            try
            {
                var placeholder = (PlaceholderItem) value;
                var placeholderJObject = JObject.FromObject(placeholder, serializer);
                placeholderJObject[_typePropertyName] = placeholder.Type;
                // Content is rebuilt here only when IsEmptyContent is false. Otherwise, whatever
                // the default serialization produced under "content" is left as it is.
                if (!placeholder.IsEmptyContent)
                {
                    var content = placeholder.Content;
                    var contentJObject = JObject.FromObject(content, serializer);
                    contentJObject[_typePropertyName] = content.Type;
                    placeholderJObject[_contentPropertyName] = contentJObject;
                }

                // A null frame list leaves the key as the default serialization produced it. A
                // non-null list, even an empty one, is replaced by a new array of the individually
                // serialized frames.
                if (placeholder.TopFrames != null)
                {
                    placeholderJObject[_topFramesPropertyName] = new JArray();
                    placeholder.TopFrames?.ForEach(contentItem =>
                    {
                        var contentItemJObject = JObject.FromObject(contentItem, serializer);
                        (placeholderJObject[_topFramesPropertyName] as JArray)?.Add(contentItemJObject);
                    });
                }

                if (placeholder.BottomFrames != null)
                {
                    placeholderJObject[_bottomFramesPropertyName] = new JArray();
                    placeholder.BottomFrames?.ForEach(contentItem =>
                    {
                        var contentItemJObject = JObject.FromObject(contentItem, serializer);
                        (placeholderJObject[_bottomFramesPropertyName] as JArray)?.Add(contentItemJObject);
                    });
                }

                placeholderJObject.WriteTo(writer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null placeholder, before any converter removal takes place.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var placeholderJObject = JObject.Load(reader);
            if (placeholderJObject == null)
                return null;

            // The removal must come before the first ToObject call so that nested and final
            // deserialization use default handling. The finally block restores the converter on
            // every path.
            serializer.Converters.Remove(this);

            PlaceholderItem placeholder;
            try
            {
                ContentItem content = null;
                var contentItemJObject = placeholderJObject[_contentPropertyName] as JObject;
                if (contentItemJObject != null)
                {
                    // The content slot is cleared so the final ToObject does not build content
                    // from the raw object. The item built here is assigned afterwards.
                    placeholderJObject[_contentPropertyName] = null;

                    JToken contentTypeToken;
                    if (!contentItemJObject.TryGetValue(_typePropertyName, out contentTypeToken))
                    {
                        // Content without "$type" is logged and stays null, which later forces the
                        // border width to 0.
                        Logger.Error("$type not found");
                    }
                    else
                    {
                        // Type.GetType with a namespace-qualified but assembly-unqualified name
                        // searches the calling assembly and the core library. The "as" cast gives
                        // null for an item that is not a ContentItem.
                        var contentItemType = Type.GetType($"{typeof(Item).Namespace}.{contentTypeToken.Value<string>()}");
                        content = contentItemJObject.ToObject(contentItemType, serializer) as ContentItem;
                    }
                }

                var topFrameJObject = placeholderJObject[_topFramesPropertyName] as JArray;
                var topFrames = new List<ContentItem>();
                if (topFrameJObject != null)
                {
                    placeholderJObject[_topFramesPropertyName] = null;

                    // Array elements that are not objects are skipped silently. Objects without
                    // "$type" are logged and skipped, so the list can be shorter than the JSON
                    // array.
                    foreach (var frameToken in topFrameJObject)
                    {
                        var frameJObject = frameToken as JObject;
                        if (frameJObject != null)
                        {
                            JToken frameType;
                            if (!frameJObject.TryGetValue(_typePropertyName, out frameType))
                            {
                                Logger.Error("$type not found");
                                continue;
                            }

                            var frameItemType = Type.GetType($"{typeof(Item).Namespace}.{frameType.Value<string>()}");
                            topFrames.Add(frameJObject.ToObject(frameItemType, serializer) as ContentItem);
                        }
                    }
                }

                // Bottom frames are read exactly like the top frames, into their own list.
                var bottomFrameJObject = placeholderJObject[_bottomFramesPropertyName] as JArray;
                var bottomFrames = new List<ContentItem>();
                if (bottomFrameJObject != null)
                {
                    placeholderJObject[_bottomFramesPropertyName] = null;

                    foreach (var frameToken in bottomFrameJObject)
                    {
                        var frameJObject = frameToken as JObject;
                        if (frameJObject != null)
                        {
                            JToken frameType;
                            if (!frameJObject.TryGetValue(_typePropertyName, out frameType))
                            {
                                Logger.Error("$type not found");
                                continue;
                            }

                            var frameItemType = Type.GetType($"{typeof(Item).Namespace}.{frameType.Value<string>()}");
                            bottomFrames.Add(frameJObject.ToObject(frameItemType, serializer) as ContentItem);
                        }
                    }
                }

                var isStubToken = placeholderJObject[_isStubContentPropertyName];
                // The border width is forced to 0 when no content was built, or when isStubContent
                // is true. For example, {"isStubContent": true, "borderWidth": 2} reads back with
                // borderWidth 0.
                if (content == null || (isStubToken != null && isStubToken.ToObject<bool>()))
                {
                    placeholderJObject[_borderWidthPropertyName] = 0;
                }

                // The remaining object is deserialized by default, and then the separately built
                // parts are assigned. After reading, both frame lists are always non-null, and
                // they are empty when the JSON had none.
                placeholder = placeholderJObject.ToObject<PlaceholderItem>(serializer);
                placeholder.TopFrames = topFrames;
                placeholder.BottomFrames = bottomFrames;
                placeholder.Content = content;
            }
            finally
            {
                serializer.Converters.Add(this);
            }

            return placeholder;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlaceholderItem);
        }
    }
}
