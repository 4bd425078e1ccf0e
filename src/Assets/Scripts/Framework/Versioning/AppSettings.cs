/*
 * Exposes the running build's version string, read straight from Unity's Application.version on
 * each access.
 */
using UnityEngine;

namespace BrataRen.Framework.Core
{
    public static class AppSettings
    {
        public static string version => Application.version;
    }
}
