/*
 * Capitalises only the first character of a string and returns null for both null and empty input.
 */
namespace Game.Scripts.Utils
{
    public static class StringExtensions
    {
        public static string ToUpperFirstLetter(this string target)
        {
            if (string.IsNullOrEmpty(target))
            {
                return null;
            }

            return char.ToUpper(target[0]) + target.Substring(1);
        }
    }
}
