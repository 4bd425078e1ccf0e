/*
 * Handles one action id in the context of a tutorial step.
 */
namespace BrataRen.Framework.Tutorial
{
	public interface TutorialActionHandler
	{
		void Handle(string actionId, TutorialStep step);
	}
}
