/// <summary>
/// Empty component table: the States pool gets zero components, names and types.
/// </summary>
public static class StatesComponentIds {

    public const int TotalComponents = 0;

    public static readonly string[] componentNames = {
    };

    public static readonly System.Type[] componentTypes = {
    };
}
