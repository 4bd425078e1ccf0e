/*
 * Plain fields: an event to wait for, action ids, a pause flag, and camera zoom and position.
 */
namespace BrataRen.Framework.Tutorial
{
	using System.Collections.Generic;
	using UnityEngine;

	public class TutorialStep
	{
		public string waitEvent;
		public List<string> actions;
		public bool pause;
		public float cameraZoom;
		public Vector3 cameraPosition;
	}
}
