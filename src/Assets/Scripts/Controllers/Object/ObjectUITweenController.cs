/*
 * Moves world objects toward UI rect targets, with one ObjectData per flight kept in
 * currentObjects. Each MoveToUI overload fills an ObjectData, chooses a position function from the
 * MovementType, raises the mover to the "AboveUI" sorting layer and queues the flight. Execute
 * then advances every queued flight by Time.deltaTime. When elapsed time reaches totalTime, the
 * flight is removed from the queue, FinalizeEntity undoes PrepareEntity for entity-based flights,
 * and onComplete runs last. The constructor stores itself in the static instance field.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using Entitas;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Events;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class ObjectUITweenController : IInitializeSystem, IExecuteSystem
	{
		DraneDex draneDex;
		readonly ObjectFactory objectFactory;
		/// <summary>
		/// Active flights. An entry leaves the list when it completes or when its UI target has
		/// been destroyed.
		/// </summary>
		List<ObjectData> currentObjects = new List<ObjectData>();
		public static ObjectUITweenController instance;

		public ObjectUITweenController()
		{
			this.objectFactory= ServiceLocator.Instance.GetService<ObjectFactory>();
			instance = this;
		}

		public void Initialize()
		{
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();
		}

		public void Execute()
		{
			// Walks from the end, so a removal inside MoveObjectToUI does not shift entries that
			// have not been visited yet.
			int i = currentObjects.Count;
			while (i-- > 0)
			{
				ObjectData data = currentObjects[i];
				// In Unity, a destroyed RectTransform compares equal to null. The entry is
				// finalized, and the rest of this frame's list is not processed.
				if (data.targetTransform == null)
				{
					currentObjects.Remove(data);
					FinalizeEntity(data);
					return;
				}
				MoveObjectToUI(data);
			}
		}

		RectTransform GetUIRectTransform(string panelId, string objectId)
		{
			DraneDexPanelView guiPanel = draneDex.GetPanelView(panelId);
			DraneDexRectView rectView = guiPanel.GetView<DraneDexRectView>(objectId);
			return rectView.rectTransform;
		}
 
		/// <summary>
		/// Linear and Bezier map to their position functions. Any other value yields null.
		/// </summary>
		Func<ObjectData, Vector3> GetTweenFunction(MovementType movementType)
		{
			switch (movementType)
			{
				case MovementType.Linear:
					return GetLinearPosition;
				case MovementType.Bezier:
					return GetBezierPosition;
			}
			return null;
		}

		public void MoveToUI(Transform entity, RectTransform follow, string endParticleFX,  float maxOffsetStart, float maxOffsetEnd,float totalTime, MovementType movementType = MovementType.Linear, Action onComplete = null)
		{
			ObjectData tweenData = new ObjectData();
			tweenData.mover = entity;
			tweenData.targetTransform = follow;
			tweenData.totalTime = totalTime;
			tweenData.onComplete = onComplete;
			tweenData.startPos = entity.position;
			// The end point is captured once here. Only the Bezier path re-reads the target each
			// frame.
			tweenData.endPos = follow.TransformPoint(follow.rect.center);
			// insideUnitCircle gives an XY vector with z = 0, so a maxOffsetStart of 2 puts the
			// first control point up to 2 units from the start.
			tweenData.startPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetStart;
			tweenData.endPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetEnd;
			tweenData.endPrtFX = endParticleFX;
			tweenData.lerpCallback = GetTweenFunction(movementType);

			MergeKingdomUtils.SetSpriteSortingLayer(entity, "AboveUI");
			
			currentObjects.Add(tweenData);

		}

		public void MoveToUI(Transform entity, string panelId, string uiObjectId, string endParticleFX, float maxOffsetStart, float maxOffsetEnd, float totalTime,MovementType movementType = MovementType.Linear, Action onComplete = null)
		{
			RectTransform follow = GetUIRectTransform(panelId, uiObjectId);
			ObjectData tweenData = new ObjectData();
			tweenData.mover = entity;
			tweenData.targetTransform = follow;
			tweenData.totalTime = totalTime;
			tweenData.onComplete = onComplete;
			tweenData.startPos = entity.position;
			tweenData.endPos = follow.TransformPoint(follow.rect.center);
			tweenData.startPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetStart;
			tweenData.endPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetEnd;
			tweenData.endPrtFX = endParticleFX;
			tweenData.lerpCallback = GetTweenFunction(movementType);

			MergeKingdomUtils.SetSpriteSortingLayer(entity, "AboveUI");
			
			currentObjects.Add(tweenData);
		}

		/// <summary>
		/// Moves the entity's view transform but starts from entity.GetPosition(). It uses
		/// PrepareEntity, so FinalizeEntity undoes the cell lock, the retain and the layer change.
		/// </summary>
		public void MoveToUI(Entity entity, string panelId, string uiObjectId, string endParticleFX,  float maxOffsetStart, float maxOffsetEnd, float totalTime, MovementType movementType = MovementType.Linear, Action onComplete = null)
		{
			RectTransform follow = GetUIRectTransform(panelId, uiObjectId);
			ObjectData tweenData = new ObjectData();
			tweenData.mover = entity.viewObject.transform;
			tweenData.targetTransform = follow;
			tweenData.totalTime = totalTime;
			tweenData.onComplete = onComplete;
			tweenData.startPos = entity.GetPosition();
			tweenData.endPos = follow.TransformPoint(follow.rect.center);
			tweenData.entity = entity;
			tweenData.targetTransform = follow;
			tweenData.startPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetStart;
			tweenData.endPointOffset = UnityEngine.Random.insideUnitCircle * maxOffsetEnd;
			tweenData.endPrtFX = endParticleFX;
			tweenData.lerpCallback = GetTweenFunction(movementType);

			PrepareEntity(entity);

			currentObjects.Add(tweenData);
		}
		
		Vector3 GetTargetPosition(ObjectData data)
		{
			return data.targetTransform.TransformPoint(data.targetTransform.rect.center);
		}

		/// <summary>
		/// Locks the grid cell for the flight and retains the entity with this controller as owner,
		/// so Entitas cannot reuse it until FinalizeEntity releases it. A duplicate retain is only
		/// written to the console.
		/// </summary>
		void PrepareEntity(Entity entity)
		{
			if (entity.hasGrid && entity.grid.cell != null)
			{
				entity.grid.cell.IsLocked = true;
			}
			try
			{
				entity.Retain(this);
			}catch (EntityIsAlreadyRetainedByOwnerException e)
			{
				Console.WriteLine(e.Message);
			}
			MergeKingdomUtils.SetEntitySpriteSortingLayer(entity, "AboveUI");
		}

		void MoveObjectToUI(ObjectData objectData)
		{
			// The position is computed before the clamp below, so on the last frame the fraction
			// can pass 1: totalTime 0.5 and elapsed 0.52 give 1.04. Vector3.Lerp clamps that
			// value, and the Bezier formula does not.
			objectData.currLerpTime += Time.deltaTime;
			objectData.mover.position = objectData.lerpCallback(objectData);

			if (objectData.currLerpTime >= objectData.totalTime)
			{
				objectData.currLerpTime = objectData.totalTime;
				// The flight is removed and finalized before the callback, so onComplete sees the
				// entity released, unlocked and back on "ObjectLayer".
				currentObjects.Remove(objectData);
				FinalizeEntity(objectData);
				objectData.onComplete?.Invoke();
			}
		}

		Vector3 GetLinearPosition(ObjectData objectData)
		{
			float curLerpPerc = objectData.currLerpTime / objectData.totalTime;
			return Vector3.Lerp(objectData.startPos,objectData.endPos,curLerpPerc);
		}

		/// <summary>
		/// Cubic Bezier from the start to the target. p1 leans off the start by startPointOffset,
		/// and p2 approaches the end from endPointOffset. At t = 0.5 the weights are 0.125, 0.375,
		/// 0.375 and 0.125.
		/// </summary>
		Vector3 GetBezierPosition(ObjectData objectData)
		{
			float curLerpPerc = objectData.currLerpTime / objectData.totalTime;
			
			Vector3 p0 = objectData.startPos;
			Vector3 p1 = p0 + objectData.startPointOffset;
			// The target is sampled every frame, so the path follows a UI element that moves
			// during the flight.
			Vector3 p3 = GetTargetPosition(objectData);
			Vector3 p2 = p3 - objectData.endPointOffset;
			
			Vector3 finalPos =
				Mathf.Pow(1 - curLerpPerc, 3) * p0 +
				3 * Mathf.Pow(1 - curLerpPerc, 2) * curLerpPerc * p1 +
				3 * (1 - curLerpPerc) * Mathf.Pow(curLerpPerc, 2) * p2 +
				Mathf.Pow(curLerpPerc, 3) * p3;
			
			return finalPos;
		}
		
		/// <summary>
		/// Only entity-based flights carry an entity. Plain Transform flights keep the "AboveUI"
		/// layer set in MoveToUI.
		/// </summary>
		void FinalizeEntity(ObjectData data)
		{
			if (data.entity != null)
			{

				if (data.entity != null)
				{
					MergeKingdomUtils.SetEntitySpriteSortingLayer(data.entity, "ObjectLayer");
				}
				
				try
				{
					data.entity.Release(this);
				}catch (EntityIsNotRetainedByOwnerException e)
				{
					Console.WriteLine(e.Message);
				}

				if (data.entity != null && data.entity.hasGrid && data.entity.grid.cell != null)
				{
					data.entity.grid.cell.IsLocked = false;
				}
				
			}
		}
		
	}
}
