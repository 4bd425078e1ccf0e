/*
 * Implemented by services that ServiceLocator hands providers of type T through RegisterProvider.
 */
namespace BrataRen.Framework.Services
{
	public interface IHasOPDependency<T>
	{
		void RegisterProvider(T provider);
	}
}
