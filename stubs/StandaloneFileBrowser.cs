// Stand-in for the standalone file browser plug-in (the system's file dialog): it prints the
// dialog's title and reads the chosen path as one line of standard input; an empty line or the
// end of input is Cancel.
using System;

namespace SFB
{
    public class ExtensionFilter
    {
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var path = SaveFilePanel(title, directory, "", "");
            return path == "" ? new string[0] : new[] { path };
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, (ExtensionFilter[])null, multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            Console.WriteLine(title + ":");
            return Console.ReadLine() ?? "";
        }
    }
}
