/*
 * JSON shape that DraneDex loads: every panel and every state.
 */
using System;
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    [Serializable]
    public class DraneDexConfig
    {
        public DraneDexPanel[] availablePanels;
        public DraneDexState[] states;
    }
}
