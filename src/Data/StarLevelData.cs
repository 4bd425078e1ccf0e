/*
 * Describes each star level's stat percentage increase and stone requirement, loaded as a list
 * under root.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class StarLevelDataRoot
    {
        public List<StarLevelData> root;
    }

    [Serializable]
    public class StarLevelData
    {
        public int starLevel;
        public float statsPercIncrease;
        public int stonesReq;
    }
}
