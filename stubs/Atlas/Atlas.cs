// Stand-in for Atlas, the mod that loads custom scenes: it can't be had here. It records each scene
// bundle it is given.
using System.Collections.Generic;

namespace Atlas
{
    public static class AtlasPlugin
    {
        public static readonly List<string> RegisteredScenes = new List<string>();

        public static void RegisterScene(string path) => RegisteredScenes.Add(path);
    }
}
