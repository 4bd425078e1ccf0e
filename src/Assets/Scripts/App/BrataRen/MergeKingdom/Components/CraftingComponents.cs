/*
 * Entitas game components for crafting: a duplicate target with its price, a field-less HUD tag,
 * recipe ingredient tallies and gear slots. RecipeComponent keeps one Ingredient per id, and
 * AddIngredient merges into an existing entry or appends a new one. After each add it notifies the
 * tutorial updateRecipe event, loading the tutorial events from the DataProvider on first use.
 * GearHolderComponent finds the first slot whose gearType matches, and treats a null or empty
 * gearId as an empty slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class DupeComponent : IComponent
    {
        public string dupedObjectId;
        public int dupePrice;
    }

    [Game]
    public class ShowUnselectSpeedUpHUD : IComponent
    {
    }

    // a generic component to represent anything that carries recipe ingredients
    [Game]
    public class RecipeComponent : IComponent
    {
        /// <summary>
        /// Must be non-null before any method runs; AddIngredient keeps ids unique by merging, so
        /// lookups only need the first match.
        /// </summary>
        public List<Ingredient> ingredients;
        public RecipeState currentState;
        public float cooldown;
        /// <summary>
        /// Cached on the first AddIngredient and reused by later calls on the same component.
        /// </summary>
        TutorialEvents tutorialEvents;

        /// <summary>
        /// Example: with [wood:2], AddIngredient("wood") gives wood:3, while AddIngredient("stone",
        /// 2) appends stone:2; id matching uses string.Equals and is case-sensitive.
        /// </summary>
        public void AddIngredient(string id, int amount = 1)
        {
            if (tutorialEvents == null)
            {
                tutorialEvents = ServiceLocator.Instance.GetService<DataProvider>().GetData<TutorialEvents>("tutorial_events", null);
            }

            foreach (var ingredient in ingredients)
            {
                if (ingredient.id.Equals(id))
                {
                    ingredient.amount += amount;
                    TutorialSystem.Notify(tutorialEvents.updateRecipe);
                    
                    // Returning here keeps the append below from adding a second entry for the
                    // same id.
                    return;
                }
            }

            ingredients.Add(new Ingredient(id, amount));
            TutorialSystem.Notify(tutorialEvents.updateRecipe);
        }

        /// <summary>
        /// Takes one unit off the matching entry and drops the entry once its amount reaches zero
        /// or below, so wood:1 disappears; an unknown id leaves the list unchanged. The loop runs
        /// backward so RemoveAt can't shift an unvisited index, and break stops after the first
        /// match.
        /// </summary>
        public void RemoveIngredient(string id)
        {
            for (int i = ingredients.Count - 1; i >= 0; i--)
            {
                var ingredient = ingredients[i];
                if (ingredient.id.Equals(id))
                {
                    ingredient.amount--;
                    if (ingredient.amount <= 0)
                    {
                        ingredients.RemoveAt(i);
                    }
                    break;
                }
            }
        }

        public bool HasIngredient(string id)
        {
            foreach (var ingredient in ingredients)
            {
                if (ingredient.id.Equals(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Example: with stone:2, asking for 2 returns true and asking for 3 returns false; an
        /// absent id returns false.
        /// </summary>
        public bool HasIngredientAmount(string id, int amount)
        {
            if (HasIngredient(id))
            {
                Ingredient actual = ingredients.Find(i => i.id.Equals(id));
                return actual.amount >= amount;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when no entry has this id.
        /// </summary>
        public int IngredientAmount(string id)
        {
            return HasIngredient(id) ? ingredients.Find(i => i.id.Equals(id)).amount : 0;
        }     
    }

	/// <summary>
	/// Serializable id and count pair; the parameterless constructor leaves id null and amount 0,
	/// and the one-argument constructor leaves amount 0.
	/// </summary>
	[Serializable]
	public class Ingredient
	{        
        public string id; // item id
        public int amount;   
                
        public Ingredient()
        {            
        }
        
        public Ingredient(string id)
        {            
            this.id = id;
        }   
        
        public Ingredient(string id, int amount)
        {            
            this.id = id;
            this.amount = amount;
        }     
    }

    [Game]
    public class GearComponent : IComponent
    {        
        public string id; // gear id
    }    

    [Game]
    public class GearHolderComponent : IComponent
    {        
        /// <summary>
        /// Null or empty gearId marks an empty slot; when several slots share a gearType, every
        /// method below uses only the first one.
        /// </summary>
        public List<GearSlot> gearSlots;

        public bool HasGear(string id)
        {
            GearSlot gearSlot = gearSlots.Find(g => g.gearId == id);
            return gearSlot != null;
        }

        /// <summary>
        /// True whenever some slot accepts this type, whether it is filled or not.
        /// </summary>
        public bool CanEquip(CraftingType gearType)
        {
            GearSlot gearSlot = gearSlots.Find(g => g.gearType == gearType);
            return gearSlot != null;
        }

        /// <summary>
        /// False when no slot of this type exists, so it is not the negation of a filled check.
        /// </summary>
        public bool IsSlotEmpty(CraftingType gearType)
        {
            GearSlot gearSlot = gearSlots.Find(g => g.gearType == gearType);
            return gearSlot != null && string.IsNullOrEmpty(gearSlot.gearId);
        }

        /// <summary>
        /// Puts id into the slot and returns the id it displaced, so the caller can handle the old
        /// gear. An empty result can mean either that there is no slot of this type or that the
        /// slot was already empty.
        /// </summary>
        public string AddOrReplaceGear(string id, CraftingType gearType)
        {
            GearSlot gearSlot = gearSlots.Find(g => g.gearType == gearType);            
            if (gearSlot == null)
                return string.Empty;

            string existingGear = gearSlot.gearId;
            gearSlot.gearId = id;
            return existingGear;                  
        }

        /// <summary>
        /// Assumes a slot of this type exists; the slot is cleared to an empty string and its
        /// previous id is returned.
        /// </summary>
        public string RemoveGear(CraftingType gearType)
        {
            GearSlot gearSlot = gearSlots.Find(g => g.gearType == gearType);
            string gearId = gearSlot.gearId;
            gearSlot.gearId = string.Empty;
            return gearId;
        }

        /// <summary>
        /// Example: slots [sword, empty, helm] give ["sword","helm"] by default, or
        /// ["sword","null","helm"] with ignoreNull false, keeping one entry per slot in slot order.
        /// </summary>
        public List<string> GetAllGearsId(bool ignoreNull = true)
        {
            List<string> gearIds = new List<string>();
            foreach (GearSlot gearSlot in gearSlots)
            {
                if (ignoreNull)
                {
                    if (!string.IsNullOrEmpty(gearSlot.gearId))
                        gearIds.Add(gearSlot.gearId);
                }
                else
                {
                    gearIds.Add(string.IsNullOrEmpty(gearSlot.gearId) ? "null" : gearSlot.gearId);
                }
            }
            return gearIds;
        }
    }

    [Serializable]
    public class GearSlot
    {
        public GearSlotType gearSlotType;
        public CraftingType gearType;
        public string gearId;

        public GearSlot(GearSlotType gearSlotType, CraftingType gearType, string gearId)
        {
            this.gearSlotType = gearSlotType;
            this.gearType = gearType;
            this.gearId = gearId;
        }
    }
}
