/*
 * Field attribute naming the service type that AbstractService.ResolveDependencies looks up to
 * fill that field.
 */
using System;

namespace BrataRen.Framework.Services
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ServiceDependency : Attribute
	{
		public Type ServiceType { get; private set; }

		public ServiceDependency(Type i_serviceType)
		{
			ServiceType = i_serviceType;
		}
	}
}
