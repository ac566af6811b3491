/*
 * Configures the ASP.NET application, covering dependency registrations and per-session handling.
 * A static constructor builds an ordered table keyed by service type, where each value is an
 * action that registers that service on an Autofac ContainerBuilder. Merge lets a second table
 * override entries by key. Session state is requested for one fixed list of Web API URL prefixes
 * in two places: PostAuthorizeRequest sets the session behavior, and PostMapRequestHandler swaps
 * the Web API handler for one marked as needing the session. In demo mode, session start and end
 * clean up a metadata cache resolved through Injector.
 */
using Autofac;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.FontSubstitutionService;
using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.Serialization;
using CustomersCanvas.Core.Serialization.Json;
using CustomersCanvas.Core.Services;
using SimplePolygraphy.Code;
using SimplePolygraphy.Code.Filters;
using SimplePolygraphy.Code.ProductFactory;
using SimplePolygraphy.Code.Serialization;
using SimplePolygraphy.Code.Services;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac.Integration.WebApi;
using NLog;
using SimplePolygraphy.Code.ImagePicker;
using SimplePolygraphy.Code.Serialization.Converter;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer;
using System.Collections.Generic;
using System.Linq;

namespace SimplePolygraphy
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// Static readonly, so it can only be assigned in the static constructor, which does so
        /// after the NLog setup call; Application_Start writes to it.
        /// </summary>
        private static readonly Logger _logger;

        static Global()
        {

            // Entries go through Add, so listing the same type twice throws ArgumentException
            // here. Entries marked SingleInstance share one object per container. The rest get
            // Autofac's default of a new instance on every resolve.
            DefaultDependencies = new TypeRegistrationOrderedDict
            {
                {
                    typeof(IEnvironment),
                    builder =>
                    {
                        builder.RegisterType<CcEnvironment>().As<IEnvironment>().SingleInstance();
                    }
                },
                {
                    typeof(ITokenService),
                    builder =>
                    {
                        builder.RegisterType<TokenService>().As<ITokenService>().SingleInstance();
                    }
                },
                {
                    typeof(ProtectableFileStorage),
                    builder =>
                    {
                        // The instance is created when this action runs, so every resolve returns
                        // that same object without needing SingleInstance.
                        builder.RegisterInstance(new ProtectableFileStorage()).AsSelf();
                    }
                },
                {
                    typeof(IProductCachingService),
                    builder =>
                    {
                        builder.RegisterType<ProductCachingService>().As<IProductCachingService>().SingleInstance();
                    }
                },
                {
                    typeof(ICcFontService),
                    builder =>
                    {
                        builder.RegisterType<CcFontService>().As<ICcFontService>().SingleInstance();
                    }
                },
                {
                    typeof(IMetaDataCache),
                    builder =>
                    {
                        builder.RegisterType<SimplePolygraphy.Code.ImagePicker.Cache>().As<IMetaDataCache>().SingleInstance();
                    }
                },
                {
                    typeof(IClientConfigJsonService),
                    builder =>
                    {
                        builder.RegisterType<ClientConfigJsonService>().As<IClientConfigJsonService>().SingleInstance();
                    }
                },
                {
                    typeof(ITempStateStorage),
                    builder =>
                    {
                        builder.RegisterType<TempStateStorage>().As<ITempStateStorage>().SingleInstance();
                    }
                },
                {
                    typeof(ITemplateConfigShortcutsService),
                    builder =>
                    {
                        builder.RegisterType<TemplateConfigShortcutsService>().As<ITemplateConfigShortcutsService>().SingleInstance();
                    }
                },
                {
                    typeof(IStatesService),
                    builder =>
                    {
                        builder.RegisterType<StatesService>().As<IStatesService>().SingleInstance();
                    }
                },
                {
                    typeof(CleanUpLogsService),
                    builder =>
                    {
                        builder.RegisterType<CleanUpLogsService>().SingleInstance();
                    }
                },
                {
                    typeof(SpConfiguration),
                    builder =>
                    {
                        // RegisterInstance makes SpConfiguration and ICcConfiguration resolve to
                        // the one shared SpConfiguration.Instance object.
                        builder.RegisterInstance(SpConfiguration.Instance).AsSelf().As<ICcConfiguration>();
                    }
                },
                {
                    typeof(IRemoteSourceConfigurationService),
                    builder =>
                    {
                        builder.RegisterType<RemoteSourceConfigurationService>().As<IRemoteSourceConfigurationService>().SingleInstance();
                    }
                },
                {
                    typeof(IProductArtifactsHelper),
                    builder =>
                    {
                        builder.RegisterType<ProductArtifactsHelper>().As<IProductArtifactsHelper>().SingleInstance();
                    }
                },
                {
                    typeof(ProductJsonConverter),
                    builder =>
                    {
                        // The key and service are the base type ProductJsonConverter, so anything
                        // resolving that type gets an SpProductJsonConverter, new on each resolve.
                        builder.RegisterType<SpProductJsonConverter>().As<ProductJsonConverter>();
                    }
                },
                {
                    typeof(StateFileSerializer),
                    builder =>
                    {
                        builder.RegisterType<StateFileSerializer>().AsSelf();
                    }
                },
                {
                    typeof(CustomersCanvas.Core.Serialization.Json.StateSerializer),
                    builder =>
                    {
                        builder.RegisterType<CustomersCanvas.Core.Serialization.Json.StateSerializer>().AsSelf();
                    }
                },
                {
                    typeof(TemplateConverter),
                    builder =>
                    {
                        builder.RegisterType<TemplateConverter>().AsSelf();
                    }
                },
                {
                    typeof(ColorManagement),
                    builder =>
                    {
                        builder.RegisterType<ColorManagement>().AsSelf().SingleInstance();
                    }
                },
                {
                    typeof(ColorConverter),
                    builder =>
                    {
                        // A lambda registration is used so the ColorManagement singleton comes
                        // from the same container. The converter is also a singleton, so it holds
                        // that one ColorManagement for its lifetime.
                        builder.Register(ctx => new ColorConverter(ctx.Resolve<ColorManagement>(), null, null)).AsSelf().SingleInstance();
                    }
                },
                {
                    typeof(Code.Filters.LongRequestActionFilter),
                    builder =>
                    {
                        // Registered through Autofac's Web API integration as an action filter
                        // scoped to ApiController, rather than as an ordinary resolvable service.
                        builder.RegisterType<LongRequestActionFilter>().AsWebApiActionFilterFor<System.Web.Http.ApiController>();
                    }
                },
                {
                    typeof(ICategoriesManager),
                    builder =>
                    {
                        // PublicGalleryFolderPath is read when this action runs, not when the
                        // table is built. The parameters are matched by name, so "categoriesRoot"
                        // and "ignoreDirectoryName" must match the constructor's parameter names.
                        builder.RegisterType<CategoriesManager>().As<ICategoriesManager>()
                            .WithParameter("categoriesRoot", SpConfiguration.Instance.PublicGalleryFolderPath)
                            .WithParameter("ignoreDirectoryName", "thumb")
                            .SingleInstance();
                    }
                },
                {
                    typeof(IFontSubstitutionService),
                    builder =>
                    {
                        builder.RegisterType<FontSubstitutionService>().As<IFontSubstitutionService>();
                    }
                },
                {
                    typeof(FrameConfigHandler),
                    builder =>
                    {
                        builder.RegisterType<FrameConfigHandler>().AsSelf();
                    }
                },
                {
                    typeof(BarcodeService),
                    builder =>
                    {
                        builder.RegisterType<BarcodeService>().AsSelf();
                    }
                },
                {
                    typeof(UserInfoService),
                    builder =>
                    {
                        builder.RegisterType<UserInfoService>().AsSelf();
                    }
                },
                {
                    typeof(ICcFileReader),
                    builder =>
                    {
                        builder.RegisterType<CcFileReader>().As<ICcFileReader>();
                    }
                },
                {
                    typeof(RemoteImageLoader),
                    builder =>
                    {
                        builder.RegisterType<RemoteImageLoader>().AsSelf();                                                
                    }
                },
                {
                    typeof(IUserGalleryFilesService),
                    builder =>
                    {
                        builder.RegisterType<UserGalleryFilesService>().As<IUserGalleryFilesService>();
                    }
                }               
            };

            // Runs before GetLogger, so the Startup logger is obtained only after this logging
            // call; the static constructor itself runs once, before Global is first used.
            NlogConfig.ForceLogging("Startup");
            _logger = LogManager.GetLogger("Startup");
        }

        /// <summary>
        /// A generic IDictionary over the non-generic OrderedDictionary that keeps insertion order,
        /// so registration actions can be run in the order they were added. Values are stored as
        /// object and cast back on every read.
        /// </summary>
        public class TypeRegistrationOrderedDict : IDictionary<Type, Action<ContainerBuilder>>
        {
            readonly OrderedDictionary _internalDict = new OrderedDictionary();

            public IEnumerator<KeyValuePair<Type, Action<ContainerBuilder>>> GetEnumerator()
            {
                // Yields pairs in insertion order; adding or removing entries while enumerating
                // invalidates the underlying enumerator.
                return new EnumeratorWrapper(_internalDict.GetEnumerator());
            }

            System.Collections.IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(KeyValuePair<Type, Action<ContainerBuilder>> item)
            {
                _internalDict.Add(item.Key, item.Value);
            }

            public void Clear()
            {
                _internalDict.Clear();
            }

            public bool Contains(KeyValuePair<Type, Action<ContainerBuilder>> item)
            {
                // The action is compared by delegate equality, so passing a separately written
                // lambda with the same body returns false even when the key is present.
                return _internalDict.Contains(item.Key) && Equals(_internalDict[item.Key], item.Value);
            }

            public void CopyTo(KeyValuePair<Type, Action<ContainerBuilder>>[] array, int arrayIndex)
            {
                foreach (var pair in this)
                {
                    // No bounds check is made: an array too short for Count throws
                    // IndexOutOfRangeException partway through, with the earlier slots already
                    // written.
                    array[arrayIndex++] = pair;
                }
            }

            public bool Remove(KeyValuePair<Type, Action<ContainerBuilder>> item)
            {
                if (!Contains(item))
                    return false;

                // Reached only when both the key and the exact action match; a matching key with a
                // different action is left in place.
                _internalDict.Remove(item.Key);
                return true;
            }

            public int Count => _internalDict.Count;
            /// <summary>
            /// The inner dictionary is created directly and never wrapped read-only, so this
            /// reports false.
            /// </summary>
            public bool IsReadOnly => _internalDict.IsReadOnly;
            public bool ContainsKey(Type key)
            {
                return _internalDict.Contains(key);
            }

            public void Add(Type key, Action<ContainerBuilder> value)
            {
                // A key already present makes OrderedDictionary throw ArgumentException, including
                // from the collection initializer in the static constructor.
                _internalDict.Add(key, value);
            }

            public bool Remove(Type key)
            {
                if (!_internalDict.Contains(key))
                    return false;

                _internalDict.Remove(key);
                return true;
            }

            public bool TryGetValue(Type key, out Action<ContainerBuilder> value)
            {
                if (_internalDict.Contains(key))
                {
                    value = (Action<ContainerBuilder>)_internalDict[key];
                    return true;
                }

                value = null;
                return false;
            }

            public Action<ContainerBuilder> this[Type key]
            {
                get
                {
                    // OrderedDictionary returns null for a missing key, so this getter yields null
                    // instead of throwing KeyNotFoundException; the setter replaces an existing
                    // entry in its position or appends a new one.
                    return (Action<ContainerBuilder>)_internalDict[key];
                }
                set
                {
                    _internalDict[key] = value;
                }
            }

            /// <summary>
            /// Both properties return new lists on each call, so later changes to the dictionary do
            /// not show up in a list already taken.
            /// </summary>
            public ICollection<Type> Keys => _internalDict.Keys.Cast<Type>().ToList();
            public ICollection<Action<ContainerBuilder>> Values => _internalDict.Values.Cast<Action<ContainerBuilder>>().ToList();

            class EnumeratorWrapper : IEnumerator<KeyValuePair<Type, Action<ContainerBuilder>>>
            {
                readonly IDictionaryEnumerator _internalEnumerator;

                public EnumeratorWrapper(IDictionaryEnumerator internalEnumerator)
                {
                    _internalEnumerator = internalEnumerator;
                }

                /// <summary>
                /// Nothing to release; the wrapped enumerator needs no disposal.
                /// </summary>
                public void Dispose() { }

                public bool MoveNext()
                {
                    return _internalEnumerator.MoveNext();
                }

                public void Reset()
                {
                    _internalEnumerator.Reset();
                }

                /// <summary>
                /// Built fresh from the underlying key and value on each read; reading it before
                /// MoveNext or after the end throws from the underlying enumerator.
                /// </summary>
                public KeyValuePair<Type, Action<ContainerBuilder>> Current => new KeyValuePair<Type, Action<ContainerBuilder>>((Type)_internalEnumerator.Key, (Action<ContainerBuilder>)_internalEnumerator.Value);

                object System.Collections.IEnumerator.Current => Current;
            }

            /// <summary>
            /// Returns a new table; entries from other win on key clashes. For example, this =
            /// {A:a1, B:b1} and other = {C:c1, B:b2} give {A:a1, C:c1, B:b2}: B is removed and
            /// re-added when b2 arrives, so it moves to the end.
            /// </summary>
            public TypeRegistrationOrderedDict Merge(TypeRegistrationOrderedDict other)
            {
                var res = new TypeRegistrationOrderedDict();

                // Reads this, then other, and writes only to res, so neither input is changed and
                // neither enumeration is disturbed.
                foreach (var i in this.Concat(other))
                {
                    if (res.ContainsKey(i.Key))
                    {
                        // Removing before adding both avoids the duplicate-key exception and moves
                        // the overridden key to the position of its later entry.
                        res.Remove(i.Key);
                    }

                    res.Add(i);
                }



                return res;
            }

        }

        public static TypeRegistrationOrderedDict DefaultDependencies;

        protected void Application_Start(object sender, EventArgs e)
        {
            // These two log lines bracket the initialization call, so a missing end line in the
            // log shows that Load did not return.
            _logger.Info("Global.Application_Start start");
            CustomersCanvasInitialization.Load();
            _logger.Info("Global.Application_Stard end");
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // Writes the new session's id to the console each time a session begins.
            Console.WriteLine(Session.SessionID);

            if (SpConfiguration.Instance.DemoModeEnabled)
            {                
                // Resolved on every new session, only when demo mode is enabled.
                var cache = Injector.Instance.Resolve<IMetaDataCache>();

                // Session.Timeout is in minutes
                cache.CleanUp(Session.Timeout);
            }

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }
        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
            if (SpConfiguration.Instance.DemoModeEnabled)
            {
                var cache = Injector.Instance.Resolve<IMetaDataCache>();
                // The directory name is the session id with a prefix; session id "abc" gives
                // "demo_abc". In ASP.NET, Session_End is raised only for in-process session state.
                cache.DeleteUserDirectory("demo_" + Session.SessionID);
            }
        }

        protected void Application_PostAuthorizeRequest()
        {
            // The null-conditional chain turns a missing context or request into a null URL, which
            // RequiresSession treats as not needing a session.
            if (RequiresSession(HttpContext.Current?.Request?.AppRelativeCurrentExecutionFilePath))
            {
                // Required asks for read-write session state. It has to be set here, after
                // authorization and before the session is acquired later in the pipeline.
                HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);
            }
        }

        /// <summary>
        /// The Web API handler of the calls that work with the session also asks for it: a session module may load the
        /// session only for such handlers and ignore SetSessionStateBehavior (Mono's does).
        /// </summary>
        protected void Application_PostMapRequestHandler()
        {
            // Only the Web API handler is replaced, and only for session URLs, so every other
            // handler and route keeps its own session behavior.
            if (Context.Handler is HttpControllerHandler && RequiresSession(Request.AppRelativeCurrentExecutionFilePath))
                Context.Handler = new SessionControllerHandler(Request.RequestContext.RouteData);
        }

        /// <summary>
        /// Adds no members: implementing the IRequiresSessionState marker interface is what makes
        /// ASP.NET load read-write session state for this handler.
        /// </summary>
        private class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            /// <summary>
            /// Passing the route data on keeps routing to the same controller and action as the
            /// handler it replaces.
            /// </summary>
            public SessionControllerHandler(RouteData routeData) : base(routeData)
            {
            }
        }

        /// <summary>The calls that work with the session (in demo mode, its user).</summary>
        private static bool RequiresSession(string url)
        {
            // A null URL, as from PostAuthorizeRequest outside a request, means no session.
            if (url == null)
                return false;

            // These are case-insensitive prefix matches on the app-relative path:
            // "~/API/editorinit/x" matches, but "~/api/GalleryDialog/GetGalleryPreview" without
            // the trailing slash does not.
            return url.StartsWith("~/api/GetItemFromFileApi/GetItemFromFile", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/Rendering/GetPsdThumbnails", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/ProductTemplates/Designs", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/ProductTemplates/Mockups", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/EditorInit", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/GalleryDialog/GetGalleryPreview/", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/Preview/GeneratePreview", StringComparison.InvariantCultureIgnoreCase)
                || url.StartsWith("~/api/HiRes/GenerateHiRes", StringComparison.InvariantCultureIgnoreCase);
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
    }
}
