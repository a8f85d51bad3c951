/*
 * Parses a color string into a System.Drawing.Color, returning Color.Empty and logging instead of
 * throwing on null or bad input. Comma lists of three or four integers are read as RGB or ARGB,
 * and anything else goes to ColorTranslator.FromHtml.
 */
using System;
using System.Drawing;

namespace Sellano.Common
{
    public class ColorUtil
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static Color FromString(string s)
        {
            if (s == null)
            {
                return Color.Empty;
            }
            try
            {
                // Empty entries are dropped, so "255,,0,0" counts as three parts and is read as
                // RGB.
                string[] stringArray = s.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                if (stringArray.Length == 3)
                {
                    try
                    {
                        int r = Convert.ToInt32(stringArray[0].Trim());
                        int g = Convert.ToInt32(stringArray[1].Trim());
                        int b = Convert.ToInt32(stringArray[2].Trim());
                        // Color.FromArgb throws for a component outside 0 to 255, and the catch
                        // below turns that, or a non-numeric part, into Color.Empty.
                        return Color.FromArgb(r, g, b);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "FromString error");
                        return Color.Empty;
                    }
                }
                if (stringArray.Length == 4)
                {
                    try
                    {
                        // Alpha comes first here: "128,255,0,0" is half-transparent red.
                        int a = Convert.ToInt32(stringArray[0].Trim());
                        int r = Convert.ToInt32(stringArray[1].Trim());
                        int g = Convert.ToInt32(stringArray[2].Trim());
                        int b = Convert.ToInt32(stringArray[3].Trim());
                        return Color.FromArgb(a, r, g, b);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "FromString error");
                        return Color.Empty;
                    }
                }
                // Any other part count, such as a single "#FF0000" or "Red", is parsed as an HTML
                // color.
                return ColorTranslator.FromHtml(s);
            }
            catch (Exception x)
            {
                Logger.Error(x, "Unable to parse color {0}.", s);
                return Color.Empty;
            }
        }
    }
}
