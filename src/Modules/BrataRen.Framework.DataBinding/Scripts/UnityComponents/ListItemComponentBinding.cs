/*
 * List item base that ignores its bound value and refreshes. Its TComponent is itself, so
 * component is this same binding.
 */
namespace BrataRen.Framework.DataBinding.UnityComponents
{
	public class ListItemComponentBinding : ComponentBinding<ListItemComponentBinding,string>
	{
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnValueChanged(string newValue)
		{

		}

		protected override void OnRefreshComponent()
		{

		}
    }
}
