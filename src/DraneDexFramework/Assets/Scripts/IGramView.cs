/*
 * Contract for child views that DraneDexPanelView initialises and indexes by GetId.
 */
namespace BrataRen.Framework.GUI
{
    public interface IGramView
    {
        void Init();
        string GetId();
    }
}
