// Stand-in for the host shell: loading an add-in (construct it, call Run) and its keyin table, the
// session's active model and file, the docking form adapter and the window manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
        public string KeyinTree { get; set; }
    }

    public abstract class AddIn
    {
        static readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        protected AddIn(IntPtr mdlDesc) { }

        protected abstract int Run(string[] commandLine);

        /// <summary>What the host does to load an add-in: registers the keyins of its keyin table,
        /// constructs the AddIn class and calls Run; returns Run's result.</summary>
        public static int Load(Type addInType, params string[] commandLine)
        {
            var attribute = addInType.GetCustomAttribute<AddInAttribute>();
            if (attribute?.KeyinTree != null)
            {
                using (var stream = addInType.Assembly.GetManifestResourceStream(attribute.KeyinTree))
                {
                    foreach (var handler in XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
                    {
                        var function = (string)handler.Attribute("Function");
                        var split = function.LastIndexOf('.');
                        keyins[(string)handler.Attribute("Keyin")] = addInType.Assembly.GetType(function.Substring(0, split), true)
                            .GetMethod(function.Substring(split + 1), BindingFlags.Public | BindingFlags.Static);
                    }
                }
            }
            var addIn = (AddIn)Activator.CreateInstance(addInType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            return addIn.Run(commandLine);
        }

        /// <summary>The handler registered for a keyin, or null.</summary>
        public static MethodInfo FindKeyin(string keyin) => keyins.TryGetValue(keyin, out var method) ? method : null;
    }

    public sealed class Session
    {
        public static Session Instance { get; } = new Session();
        public DgnModel GetActiveDgnModel() => new DgnModel(ApplicationClass.Current.Model);
        public DgnFile GetActiveDgnFile() => new DgnFile(ApplicationClass.Current.File);
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    public class Adapter : System.Windows.Forms.Form
    {
        public bool NETDockable { get; set; }
        public bool AutoOpen { get; set; }
        /// <summary>
        /// This stub does nothing here, while the real Adapter method attaches the form to
        /// MicroStation as a top-level window.
        /// </summary>
        public void AttachAsTopLevelForm(AddIn addIn, bool restoreLocation) { }
    }
}

namespace Bentley.MicroStation.InteropServices
{
    public static class Utilities
    {
        public static Application ComApp => ApplicationClass.Current;
    }
}

namespace Bentley.Windowing
{
    public enum DockLocation { Floating, Left, Right, Top, Bottom }

    public sealed class WindowContent
    {
        public System.Windows.Forms.Form Form { get; internal set; }
    }

    public sealed class WindowManager
    {
        public static WindowManager GetForMicroStation() => new WindowManager();

        /// <summary>
        /// This stub only wraps the form and ignores name, title and location, while the real
        /// DockPanel docks the form in the MicroStation window.
        /// </summary>
        public WindowContent DockPanel(System.Windows.Forms.Form form, string name, string title, DockLocation location) => new WindowContent { Form = form };
    }
}
