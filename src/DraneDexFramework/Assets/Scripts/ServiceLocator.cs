/*
 * Registry of services keyed by type, with a lazily created shared instance. Adding a service
 * re-resolves every registered service: fields marked with ServiceDependency through
 * AbstractService, and providers for IHasOPDependency. Only after that does it run the new
 * service's Awake and then Start. Lookup tries the exact key first and falls back to any
 * registered service assignable to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataRen.Framework.Services
{
	public class ServiceLocator
	{
		private static ServiceLocator instance;
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static ServiceLocator Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ServiceLocator();
				}
				return instance;
			}
		}

		public void AddService<T>(T service) where T : class
		{
			// The key is the compile-time T, not the runtime type, so a later registration with
			// the same T replaces the earlier entry.
			services[typeof(T)] = service;

			// ToList takes a snapshot of the values, so a hook that registers more services does
			// not disturb this loop.
			foreach (var other in services.Values.ToList())
			{
				// The new service itself gets null and so looks up each provider it needs. Every
				// other service gets the new one offered as a candidate provider.
				ResolveDependencies(other, other == service ? null : service);
			}

			IService iService = service as IService;
			if (iService != null)
			{
				iService.Awake();
				iService.Start();
			}
		}

		public T GetService<T>() where T : class
		{
			return GetService(typeof(T)) as T;
		}

		public object GetService(Type type)
		{
			object service;
			if (services.TryGetValue(type, out service))
			{
				return service;
			}
			// Fallback example: a service registered as Concrete, which implements IFoo, is
			// returned for GetService(typeof(IFoo)). With several matches, the first in dictionary
			// enumeration order wins.
			return services.Values.FirstOrDefault(s => type.IsInstanceOfType(s));
		}

		private void ResolveDependencies(object service, object added)
		{
			AbstractService abstractService = service as AbstractService;
			if (abstractService != null)
			{
				abstractService.ResolveDependencies();
			}

			foreach (var dependencyInterface in service.GetType().GetInterfaces())
			{
				if (dependencyInterface.IsGenericType && dependencyInterface.GetGenericTypeDefinition() == typeof(IHasOPDependency<>))
				{
					Type providerType = dependencyInterface.GetGenericArguments()[0];
					// When added is set, it is the only candidate, so a service is only re-offered
					// the new arrival and is not given the providers it already had.
					object provider = added ?? GetService(providerType);
					// The provider must match the generic argument and cannot be the service
					// itself. An added service of another type registers nothing on this pass.
					if (provider != null && provider != service && providerType.IsInstanceOfType(provider))
					{
						dependencyInterface.GetMethod("RegisterProvider").Invoke(service, new object[] { provider });
					}
				}
			}
		}
	}
}
