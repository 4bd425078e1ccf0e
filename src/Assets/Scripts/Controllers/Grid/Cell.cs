using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.Data;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers.Grid
{
    /// <summary>
    /// Class that represents a cell in the Grid
    /// </summary>
    public class Cell
    {
        public int typeId;
        public int row;
        public int column;
        public float deadHP { get; private set; }
        public bool IsLocked {get;set;}
        private Entity occupant;
        public List<Entity> footprintObjects = new List<Entity>();
        public List<Cell> neighbourCells = new List<Cell>();
        public int deadLevel;
        public bool isHealing;
        public bool Healed;
        
        /// <summary>
        /// Sets a new occupant for the cell
        /// </summary>
        /// <param name="occupant"></param>
        public void SetOccupant(Entity occupant)
        {
            this.occupant = occupant;
        }
        
        /// <summary>
        /// Gets the current occupant of the cell
        /// </summary>
        /// <returns></returns>
        public Entity GetOccupant()
        {
            return occupant;
        }

        /// <summary>
        /// Checks if the cell is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // A null occupant means empty; footprintObjects are not considered.
            return occupant == null;
        }

        /// <summary>
        /// Checks if we have footprint objects for the cell
        /// </summary>
        /// <returns></returns>
        public bool HasFootprintObjects()
        {
            return footprintObjects.Count > 0;
        }

        /// <summary>
        /// Set the deadHP for the cell
        /// </summary>
        /// <param name="amount"></param>
        public void SetDeadHP(float amount)
        {
            deadHP = amount;
            // Negative amounts are stored as 0, so deadHP is never negative.
            deadHP = Mathf.Clamp(deadHP, 0f, float.MaxValue);
        }

        /// <summary>
        /// Heals the cell by an amount. If HP reaches zero, the cell comes back to life
        /// </summary>
        /// <param name="amount"></param>
        public void Heal(float amount)
        {
            deadHP -= amount;
            // Healing more than the remaining HP stops at 0. A negative amount raises HP.
            deadHP = Mathf.Clamp(deadHP, 0f, float.MaxValue);
        }

        /// <summary>
        /// Check if cell is a void cell
        /// </summary>
        /// <returns></returns>
        public bool IsVoidCell()
        {
            // Any negative typeId marks a void cell.
            return typeId < 0;
        }

        /// <summary>
        /// Determines if this cell is dead
        /// </summary>
        /// <returns></returns>
        public bool IsDead()
        {
            // Healed overrides any remaining HP; at 0 HP the cell is not dead.
            return deadHP > 0 && !Healed;
        }
    }
}
