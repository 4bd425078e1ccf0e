/*
 * Holds the state of one object's flight toward a UI rect: the mover, its end points, random
 * offsets, elapsed time, the position function and the completion callback.
 */
using System;
using Entitas;
using BrataRen.MergeKingdom.Controllers;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class ObjectData
	{
		public Entity entity;
		public Transform mover;
		public RectTransform targetTransform;
		public float totalTime;
		public float currOffset;
		public float currLerpTime;
		public Vector3 startPos;
		public Vector3 endPos;
		public Action onComplete;
		public Vector3 startPointOffset;
		public Vector3 endPointOffset;
		public string endPrtFX;
		public Func<ObjectData, Vector3> lerpCallback;
	}
}
