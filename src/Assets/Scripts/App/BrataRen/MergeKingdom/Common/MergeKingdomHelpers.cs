/*
 * Collects the knight entities that count as heroes living in a healed hut and returns them with
 * the highest level first. GetAllHeroInCamp reads every Knight entity from the shared game pool
 * and looks up each one's hut through the WorldController by its hutUniqueId. It filters on the
 * knight's game object data and the Healed flag of the hut's cell, then sorts the new list with
 * the shared comparer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace BrataRen.MergeKingdom.Common
{
    public class MergeKingdomHelpers
    {
        /// <summary>
        /// Negating CompareTo sorts by descending level, so levels 1, 3, 2 become 3, 2, 1;
        /// List.Sort is unstable, so knights of equal level come out in no fixed order.
        /// </summary>
        static Comparison<Entitas.Entity> comparerMethodForKnightsSorting = (x,y) =>
        {
            return -1 * x.gameObject.level.CompareTo(y.gameObject.level);
        };
        
        public static List<Entitas.Entity> GetAllHeroInCamp(DataProvider dataProvider, WorldController worldController)
        {
            List<Entitas.Entity> entities = new List<Entitas.Entity>();
            var knights = Pools.sharedInstance.game.GetEntities(GameMatcher.Knight);
            foreach (var knight in knights)
            {
                var hut = worldController.GetGridEntityByUniqueIdFast(knight.knight.hutUniqueId, true);
                // A knight is kept only if its object id is non-empty, DataProvider reports that
                // id as a hero, it is not flagged excludeFromSave, and the hut lookup returned an
                // entity whose cell is Healed.
                if (knight != null &&
                    knight.hasGameObject &&
                    !string.IsNullOrEmpty(knight.gameObject.id) &&
                    dataProvider.IsHero(knight.gameObject.id) &&
                    !knight.gameObject.excludeFromSave &&
                    hut != null &&
                    hut.cell != null &&
                    hut.cell.Healed)
                {
                    entities.Add(knight);
                }
            }
            entities.Sort(comparerMethodForKnightsSorting);
            return entities;
        }
    }
}
