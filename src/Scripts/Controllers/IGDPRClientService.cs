/*
 * Lets callers open the privacy consent settings.
 */
namespace BrataRen.Framework.Services.GDPR
{
	public interface IGDPRClientService
	{
		void ShowPrivacyPolicySettings();
	}
}
