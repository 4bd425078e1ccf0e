/// <summary>
/// Integer 2D coordinate with component-wise addition, e.g. (1,2)+(3,4) gives (4,6), and equality
/// that compares both x and y.
/// </summary>
public struct IntVector2 {
    public int x;
    public int y;

    public IntVector2(int x, int y) {
        this.x = x;
        this.y = y;
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b) {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static bool operator ==(IntVector2 a, IntVector2 b) {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b) {
        return !(a == b);
    }
}
