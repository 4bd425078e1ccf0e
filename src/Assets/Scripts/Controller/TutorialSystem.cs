/*
 * Runs one tutorial at a time as a sequence of steps driven by event strings passed to Notify.
 * With no tutorial running, an event starts the first configured tutorial whose startEvent matches
 * and whose id is not marked complete in persistency. With one running, an event equal to the
 * current step's waitEvent advances to the next step. Entering a step tracks it, runs its actions
 * through the handler, and moves on at once when the step has no waitEvent; passing the last step
 * marks the tutorial complete. Initialize must run first.
 */
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.Framework.Tutorial
{
	public static class TutorialSystem
	{
		public static bool enable = true;

		static TutorialConfig config;
		static TutorialActionHandler actionHandler;
		static IPersistencyService persistency;
		static TutorialData currentTutorial;
		static int currentStepIndex;

		public static void Initialize(TutorialConfig tutorialConfig, TutorialActionHandler handler)
		{
			config = tutorialConfig;
			actionHandler = handler;
			persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
			currentTutorial = null;
			currentStepIndex = 0;
			TutorialTracker.Initialize();
		}

		public static bool IsTutorialActive()
		{
			return enable && currentTutorial != null;
		}

		static bool IsTutorialCompleted(string id)
		{
			return persistency.GetBool(id, false);
		}

		public static void Notify(string eventId)
		{
			if (!enable || config == null || string.IsNullOrEmpty(eventId))
				return;

			if (currentTutorial == null)
			{
				TutorialData tutorial = config.tutorials.Find(t => t.startEvent == eventId && !IsTutorialCompleted(t.id));
				if (tutorial != null)
				{
					GGLogger.GetLogWriter("Tutorial").Info("Start tutorial " + tutorial.id);
					currentTutorial = tutorial;
					EnterStep(0);
				}
			}
			else if (currentTutorial.steps[currentStepIndex].waitEvent == eventId)
			{
				EnterStep(currentStepIndex + 1);
			}
		}

		public static void CompleteTutorial(string id)
		{
			GGLogger.GetLogWriter("Tutorial").Info("Complete tutorial " + id);
			// The completion flag is stored even for a tutorial that is not the current one, so
			// that tutorial can no longer start.
			persistency.SetBool(id, true, true);
			if (currentTutorial != null && currentTutorial.id == id)
			{
				currentTutorial = null;
				currentStepIndex = 0;
			}
		}

		public static void SkipCurrentTutorial()
		{
			if (currentTutorial != null)
				CompleteTutorial(currentTutorial.id);
		}

		static void EnterStep(int stepIndex)
		{
			TutorialData tutorial = currentTutorial;
			if (stepIndex >= tutorial.steps.Count)
			{
				CompleteTutorial(tutorial.id);
				return;
			}

			currentStepIndex = stepIndex;
			TutorialStep step = tutorial.steps[stepIndex];
			TutorialTracker.Track(tutorial.id, stepIndex);
			if (step.actions != null)
			{
				foreach (string action in step.actions)
				{
					actionHandler.Handle(action, step);
					// An action may complete or skip the tutorial, or move the step through
					// Notify. Stopping here keeps the rest of this step's actions and the
					// auto-advance from running on a step that is no longer current.
					if (currentTutorial != tutorial || currentStepIndex != stepIndex)
						return;
				}
			}

			if (string.IsNullOrEmpty(step.waitEvent))
				EnterStep(stepIndex + 1);
		}
	}
}
