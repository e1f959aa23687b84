/*
 * Keeps three fixed colour palettes as internal static lists of hex strings in #rrggbb form.
 */
using System.Collections.Generic;
namespace RiMAP
{
    class ColorPalettes
    {
        /// <summary>
        /// All three palettes hold twelve entries each; the fields and their lists can be changed,
        /// so any edit is seen by every reader in the assembly.
        /// </summary>
        internal static List<string> Palette1 = new List<string>() { "#3caf99", "#b7814a", "#b789d8", "#ffde3e", "#fc921f", "#9e559c", "#a7c636", "#149ece", "#ed5151", "#7f7f7f", "#b54778", "#6b6bd6" };
        internal static List<string> Palette2 = new List<string>() { "#fce138", "#ff9399", "#fcd27e", "#f1983c", "#a553b7", "#b1a9d0", "#6ecffc", "#4c81cd", "#fc6f84", "#fc3e5a", "#6af689", "#48885c" };
        internal static List<string> Palette3 = new List<string>() { "#614444", "#751555", "#d47013", "#d68989", "#211173", "#82aad6", "#7bfaeb", "#6ec9a8", "#6b6408", "#eada40", "#ccc54a", "#1fc235" };
    }
}
