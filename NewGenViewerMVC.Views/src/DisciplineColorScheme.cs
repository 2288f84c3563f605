/*
 * Returns the same fixed values whatever discipline is passed in: a null graphic location, white
 * both as the hex string and as an RGB Color, and one constant pale highlight Color.
 */
using Melmedex.Utilities;

namespace NewGenViewerMVC.Views
{
    public class DisciplineColorScheme
    {
        public static string GetGraphicLocation(Discipline discipline = Discipline.Default)
        {
            return null;
        }

        public static string GetHexColor(Discipline discipline = Discipline.Default)
        {
            return "#FFFFFF";
        }

        public static Color GetColor(Discipline discipline = Discipline.Default)
        {
            return new Color(255, 255, 255);
        }

        public static Color GetHighlightColor(Discipline discipline = Discipline.Default)
        {
            return new Melmedex.Utilities.Color(249, 227, 178);
        }
    }
}
