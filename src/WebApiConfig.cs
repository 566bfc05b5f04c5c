/*
 * Sets up Web API with attribute routes, a BasicAuthenticationHandler given the configured
 * UsersFile, and full error details in every error reply. It also installs its own dependency
 * resolver, which builds each ApiController through that controller's single public constructor.
 * IMapper parameters receive the one AutoMapper mapper built from MappingProfile, and every other
 * parameter receives a new MsPosDataClassesDataContext. Each request scope from BeginScope is a
 * fresh resolver with its own list, so disposing the scope disposes only the contexts made for
 * that request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using AutoMapper;
using Dallerel.Helper.Setting;
using MSPOSL2S;
using SeldaVia.BotHelpers;
using Stubs.SignIn;

namespace SeldaVia.Accounting
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.MessageHandlers.Add(new BasicAuthenticationHandler(SettingHelper.SettingModel.UsersFile));
            var mapper = new MapperConfiguration(c => c.AddProfile<MappingProfile>()).CreateMapper();
            config.DependencyResolver = new ControllerResolver(mapper);
            // Error replies then carry the exception message and stack trace, and the tests read
            // ExceptionMessage from them.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
        }
    }

    /// <summary>
    /// Builds each controller with a new data context, disposed with the request, and the shared mapper.
    /// </summary>
    public class ControllerResolver : IDependencyResolver
    {
        private readonly IMapper _mapper;
        private readonly List<IDisposable> _owned = new List<IDisposable>();

        public ControllerResolver(IMapper mapper)
        {
            _mapper = mapper;
        }

        public IDependencyScope BeginScope() => new ControllerResolver(_mapper);

        public object GetService(Type serviceType)
        {
            // Returning null for other types lets Web API fall back to its built-in services.
            if (!typeof(ApiController).IsAssignableFrom(serviceType))
                return null;
            // Single throws when a controller has no public constructor or more than one.
            var constructor = serviceType.GetConstructors().Single();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private object Resolve(Type type)
        {
            if (type == typeof(IMapper))
                return _mapper;
            // Any parameter type other than IMapper gets its own new data context, so two such
            // parameters get two separate contexts.
            var dataContext = new MsPosDataClassesDataContext(CommonHelper.GetConnectionString());
            _owned.Add(dataContext);
            return dataContext;
        }

        public IEnumerable<object> GetServices(Type serviceType) => Enumerable.Empty<object>();

        public void Dispose() => _owned.ForEach(d => d.Dispose());
    }
}
