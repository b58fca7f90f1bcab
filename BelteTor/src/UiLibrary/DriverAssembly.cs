using System.Reflection;

namespace UiLibrary
{
    /// <summary>
    /// Where the driver's images live: the pack URI of the driver executable, to which callers add
    /// ";component/Images/...".
    /// </summary>
    public static class DriverAssembly
    {
        public static string AssemblyPack
        {
            get
            {
                // Without an entry assembly (a host that is not the driver) this library stands in.
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(DriverAssembly).Assembly;
                return "pack://application:,,,/" + assembly.GetName().Name;
            }
        }
    }
}
