/*
 * Holds one test's variant data as a JSON object.
 */
using Newtonsoft.Json.Linq;

namespace BrataRen.Framework.Services.ABTest
{
    public class RegisteredABTest
    {
        public JObject VariantData { get; set; }
    }
}
