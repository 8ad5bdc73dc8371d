// Stand-in for OtherLoader, the mod that loads item bundles: it can't be had here. It records each
// direct load it is given.
using System.Collections.Generic;

namespace OtherLoader
{
    public record DirectLoad(string FolderPath, string Guid, string Dependencies, string LoadFirst, string LoadAny, string LoadLast);

    public static class OtherLoader
    {
        public static readonly List<DirectLoad> DirectLoads = new List<DirectLoad>();

        public static void RegisterDirectLoad(string folderPath, string guid, string dependencies, string loadFirst, string loadAny, string loadLast) =>
            DirectLoads.Add(new DirectLoad(folderPath, guid, dependencies, loadFirst, loadAny, loadLast));
    }
}
