using System.Drawing;
using System.IO;
using System.Reflection;

namespace TasksAndProjectsOutlookAddin.Properties
{
    /// <summary>
    /// The add-in's embedded art (blank placeholders), loaded from the assembly's manifest resources.
    /// </summary>
    internal class Resources
    {
        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }

        internal static Icon CalraDexSuiteIcon
        {
            get { return new Icon(GetStream("CalraDexSuiteIcon.ico")); }
        }

        internal static Image Star
        {
            get { return Image.FromStream(GetStream("Star.png")); }
        }
    }
}
