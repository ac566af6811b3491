// Stand-in for BundleTransformer.Core: files kept in the listed order and joined unchanged (no LESS translation, no minification).
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Optimization;
using BundleTransformer.Core.Builders;
using BundleTransformer.Core.Transformers;

namespace BundleTransformer.Core.Orderers
{
    /// <summary>Keeps the files in the order they were included.</summary>
    public class NullOrderer : IBundleOrderer
    {
        public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)
        {
            return files;
        }
    }
}

namespace BundleTransformer.Core.Builders
{
    /// <summary>Builds nothing: the bundle's transformer reads and joins the files.</summary>
    public class NullBuilder : IBundleBuilder
    {
        public string BuildBundleContent(Bundle bundle, BundleContext context, IEnumerable<BundleFile> files)
        {
            return string.Empty;
        }
    }
}

namespace BundleTransformer.Core.Transformers
{
    /// <summary>Joins the bundle's files, each after a comment with its virtual path.</summary>
    public abstract class TransformerBase : IBundleTransform
    {
        protected abstract string ContentType { get; }

        public void Process(BundleContext context, BundleResponse response)
        {
            var content = new StringBuilder();
            foreach (var file in response.Files)
            {
                using (var reader = new StreamReader(file.VirtualFile.Open()))
                {
                    content.AppendLine("/* " + file.IncludedVirtualPath + " */");
                    content.AppendLine(reader.ReadToEnd());
                }
            }
            response.Content = content.ToString();
            response.ContentType = ContentType;
        }
    }

    public class StyleTransformer : TransformerBase
    {
        protected override string ContentType => "text/css";
    }

    public class ScriptTransformer : TransformerBase
    {
        protected override string ContentType => "text/javascript";
    }
}

namespace BundleTransformer.Core.Bundles
{
    /// <summary>A script bundle joined by <see cref="ScriptTransformer"/>.</summary>
    public class CustomScriptBundle : Bundle
    {
        public CustomScriptBundle(string virtualPath) : base(virtualPath, new ScriptTransformer())
        {
            Builder = new NullBuilder();
        }
    }
}

namespace BundleTransformer.Core.Resolvers
{
    /// <summary>Resolves bundle paths against the application's bundle table.</summary>
    public class CustomBundleResolver : IBundleResolver
    {
        private readonly BundleResolver _resolver = new BundleResolver(BundleTable.Bundles);

        public bool IsBundleVirtualPath(string virtualPath)
        {
            return _resolver.IsBundleVirtualPath(virtualPath);
        }

        public IEnumerable<string> GetBundleContents(string virtualPath)
        {
            return _resolver.GetBundleContents(virtualPath);
        }

        public string GetBundleUrl(string virtualPath)
        {
            return _resolver.GetBundleUrl(virtualPath);
        }
    }
}
