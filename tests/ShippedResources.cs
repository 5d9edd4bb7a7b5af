using System;
using System.IO;

namespace Game.Tests
{
    static class ShippedResources
    {
        // Copies the game's shipped tables into folder/JSONFiles, where a test lays down the rows it needs.
        public static void CopyTo(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "JSONFiles"));
            foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "JSONFiles")))
                File.Copy(f, Path.Combine(folder, "JSONFiles", Path.GetFileName(f)));
        }
    }
}
