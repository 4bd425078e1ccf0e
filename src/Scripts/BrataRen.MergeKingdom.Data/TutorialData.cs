using System.Collections.Generic;

namespace BrataRen.Framework.Tutorial
{
    /// <summary>
    /// Fields are public, start null, and are not validated here.
    /// </summary>
    public class TutorialData
    {
        public string id;
        public string startEvent;
        public List<TutorialStep> steps;
    }
}
