/*
 * Base for services that fill fields marked with ServiceDependency by looking them up in a
 * ServiceLocator. It uses the locator passed to the constructor, or the shared instance when that
 * is null. The lifecycle hooks are empty virtuals for subclasses to override.
 */
using System.Reflection;

namespace BrataRen.Framework.Services
{
	public abstract class AbstractService : IService
	{
		private readonly ServiceLocator serviceLocator;

		protected AbstractService(ServiceLocator i_serviceLocator)
		{
			serviceLocator = i_serviceLocator;
		}

		public virtual void Awake()
		{
		}

		public virtual void Start()
		{
		}

		public virtual void Destroy()
		{
		}

		public void ResolveDependencies()
		{
			ServiceLocator locator = serviceLocator ?? ServiceLocator.Instance;
			// Walks from the concrete type up to, but not including, AbstractService, because
			// DeclaredOnly hides fields declared on base classes, private ones included.
			for (System.Type type = GetType(); type != null && type != typeof(AbstractService); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ServiceDependency dependency = field.GetCustomAttribute<ServiceDependency>();
					// Fields that are already set are left alone, so repeated calls fill only the
					// ones still null. ServiceLocator runs this on every AddService. A lookup that
					// finds nothing writes null.
					if (dependency != null && field.GetValue(this) == null)
					{
						field.SetValue(this, locator.GetService(dependency.ServiceType));
					}
				}
			}
		}
	}
}
