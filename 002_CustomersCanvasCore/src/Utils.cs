using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using ColorConverter = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter;

namespace CustomersCanvas.Core
{
    public static class Utils
    {
        public static readonly string MainContainerName;
        public static readonly string BgContainerName;
        public static readonly string FgContainerName;
        public static readonly string MockupContainerName;
        public static readonly string SpineAndFoldingContainerName;
        public static readonly string CustomUserKey;

        private static readonly Newtonsoft.Json.JsonSerializer _mergeSerializer;

        static Utils()
        {
            MainContainerName = "Main";
            BgContainerName = "Background";
            FgContainerName = "Foreground";
            MockupContainerName = "Mockup";
            SpineAndFoldingContainerName = "Spine&Folding";
            CustomUserKey = "__CustomUserKey";

            var serializer = new Newtonsoft.Json.JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new WritablePropertiesOnlyResolver(),
                TypeNameHandling = TypeNameHandling.Auto
            };
            serializer.Converters.Add(Injector.Instance.Resolve<ColorConverter>());
            _mergeSerializer = serializer;
        }

        public static bool EqualsOfFloatNumbers(double first, double second)
        {
            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(first, second);
        }

        public static bool EqualsOfFloatNumbers(double first, double second, double tolerance)
        {
            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(first, second, tolerance);
        }

        public static bool EqualsOfColor(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static string GetMd5(object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var bytes = new List<byte>(Encoding.UTF8.GetByteCount(json));
            bytes.AddRange(Encoding.UTF8.GetBytes(json));
            return Common.CalculateMD5(bytes.ToArray());
        }

        public static Path CreateRectanglePath(System.Drawing.RectangleF rectangle)
        {
            return Path.CreateRectanglePath(rectangle);
        }

        public static Path CreateRectanglePath(float x, float y, float width, float height)
        {
            return Path.CreateRectanglePath(x, y, width, height);
        }

        public static Path CreateEllipsePath(System.Drawing.RectangleF rectangle)
        {
            return Path.CreateEllipsePath(rectangle);
        }

        public static bool TryDeleteFile(string filePath)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static string GetVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        public static string GetLongPathPrefix()
        {
            // Windows alone knows the \\?\ prefix; elsewhere it would put every path under a folder named "?".
            if (System.IO.Path.DirectorySeparatorChar == '\\' && HttpRuntime.TargetFramework >= new Version("4.6.2"))
                return "\\\\?\\";

            return "";
        }

        public static T Merge<T>(params T[] objects) where T : class
        {
            return Merge((IEnumerable<T>)objects);
        }

        public static T Merge<T>(IEnumerable<T> objects) where T : class
        {
            objects = objects.Where(o => o != null).ToArray();
            if (!objects.Any())
                return default(T);

            return objects
                .Select(o => JObject.FromObject(o, _mergeSerializer))
                .Aggregate((acc, current) =>
                {
                    acc.Merge(current, new JsonMergeSettings
                    {
                        MergeArrayHandling = MergeArrayHandling.Replace,
                        MergeNullValueHandling = MergeNullValueHandling.Ignore
                    });
                    return acc;
                })
                .ToObject<T>(_mergeSerializer);
        }

        public static ICollection<T> EmptyCollectionOf<T>()
        {
            return new T[0];
        }
    }
}
