using System.Windows.Controls;

namespace UiLibrary
{
    /// <summary>
    /// A page shown inside the device frame; a device lists its own in DeviceBase.ObscPages.
    /// </summary>
    public class FrameSubPage : Page
    {
    }
}
