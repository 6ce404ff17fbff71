using System;

namespace CLCore.Updater
{
    public static class PathUtils
    {
        // Client files are looked up the way Windows does: case does not matter.
        public static readonly StringComparer PathComparer = StringComparer.OrdinalIgnoreCase;

        // One separator and no leading one, so "data/map.dat" and "\Data\map.dat" share a key.
        public static string Normalize(string relativePath)
        {
            return relativePath.Replace('\\', '/').TrimStart('/');
        }
    }
}
