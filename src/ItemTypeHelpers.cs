using Bentley.DgnPlatformNET.DgnEC;

namespace PavementMarkingTool
{
    /// <summary>
    /// Creates and finds item type libraries in the active design file.
    /// </summary>
    public static class ItemTypeHelpers
    {
        /// <summary>
        /// Creates and writes a new item type library; the message tells what happened.
        /// </summary>
        public static bool CreateNewLibrary(string name, out string message)
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.Create(name, Program.ActiveDgnFile))
            {
                if (library != null && library.Write())
                {
                    message = "Created item type library " + name + ".";
                    return true;
                }
            }

            message = "Unable to create item type library " + name + ".";
            return false;
        }

        public static ItemTypeLibrary GetItemTypeLibarayByName(string name)
        {
            return ItemTypeLibrary.FindByName(name, Program.ActiveDgnFile);
        }
    }
}
