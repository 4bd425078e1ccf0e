using System.Collections.Generic;

namespace BrataRen.Framework.Tutorial
{
    public class TutorialConfig
    {
        /// <summary>
        /// Null until assigned; callers must check before iterating.
        /// </summary>
        public List<TutorialData> tutorials;
    }
}
