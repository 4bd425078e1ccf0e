/*
 * Holds one position tween: easing, start and target points, elapsed and total duration, and a
 * completion callback. TweenToPosition resets all of these and sets isDirty, and OnComplete runs
 * the stored callback.
 */
using System;
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class TweenComponent : IComponent
	{		
		public Easing.Functions easeType = Easing.Functions.QuadraticEaseOut;
		public Vector3 startPosition;
		public Vector3 targetPosition;
		public float currDuration {get;set;}
		public float duration {get;set;}
		public bool isDirty;
		private Action onComplete;

		public void TweenToPosition(Vector3 start, Vector3 end, float duration, Easing.Functions easeType, Action onComplete)
		{
			this.easeType = easeType;
			startPosition = start;
			targetPosition = end;
			this.duration = duration;
			isDirty = true;
			// Setting elapsed time back to zero restarts a tween that is already running.
			currDuration = 0.0f;
			this.onComplete = onComplete;
		}

		/// <summary>
		/// Does nothing if no callback was given; the callback is not cleared, so a second call
		/// runs it again.
		/// </summary>
		public void OnComplete()
		{
			if (onComplete != null)
				onComplete();
		}
	}
}
