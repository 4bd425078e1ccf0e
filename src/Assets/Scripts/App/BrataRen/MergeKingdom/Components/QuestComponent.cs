/*
 * QuestActor points an entity at the quest entity it is on. QuestComponent holds the quest's
 * state, id, timers, owner and the unique ids of the actors taking part.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class QuestActor : IComponent
	{		
		public Entity currQuestEntity;
	}	

	[Game]
	public class QuestComponent : IComponent
	{
		public QuestState questState;
		public string currQuestId;
		public float totalTime;
		public float remainingTime;
		public Entity owner;
		public float coolDownTime;
		public List<long> currActors;
	}
}
