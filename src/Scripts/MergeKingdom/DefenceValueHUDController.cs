/*
 * Entitas initialize-and-execute system that, on Initialize, looks up the DataProvider service and
 * keeps it.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using Framework.Services;
    using Framework.GUI;
    using Framework;
    using Entitas;

    using Data;

    public class DefenceValueHUDController : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private DataProvider dataProvider = null;

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public void Execute()
        {
        }
    }
}
