using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// The driver's two accent colours. The labels and profile items read them each time they
    /// build a colour, so a driver that sets its own colours at start-up changes them everywhere.
    /// </summary>
    public static class CustomColor
    {
        /// <summary>
        /// Main accent: selection on the dark theme, hover on the light one.
        /// </summary>
        public static Color COLOR_THEME = Color.FromRgb(0xFF, 0x80, 0x00);

        /// <summary>
        /// Second accent: hover on the dark theme, selection on the light one.
        /// </summary>
        public static Color COLOR_SECONDARY = Color.FromRgb(0x84, 0x84, 0x84);
    }
}
