/*
 * Supplies the current user's identifier to other services.
 */
namespace BrataRen.Framework.Services.User
{
	public interface IUserService
	{
		string GetUserID();
	}
}
