/*
 * Looks up a level in the active design file by name; if that lookup throws, a message goes to the
 * console and the level named Default is returned instead.
 */
using Bentley.Interop.MicroStationDGN;
using System;

namespace PavementMarkingTool
{
    public static class Levels
    {
        public static Level LevelFromName(string levelName)
        {
            try
            {
                return Program.microstation.ActiveDesignFile.Levels.Find(levelName);
            }
            catch
            {
                Console.WriteLine("Level [" + levelName + "] not found. Setting element to level 0.");
            }
            return Program.microstation.ActiveDesignFile.Levels.Find("Default");
        }
    }
}
