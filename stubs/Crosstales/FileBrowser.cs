// Stand-in for Crosstales' FileBrowser (Crosstales.FB): instead of a dialog it prints the title and
// the filter, then reads the chosen path as the next line of standard input; an empty line or the
// end of input cancels ("").
using System;
using System.Linq;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }

    public static class FileBrowser
    {
        public static string OpenSingleFile(string title, string directory, params ExtensionFilter[] extensions) => Ask(title, extensions);

        public static string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions) => Ask(title, extensions);

        static string Ask(string title, ExtensionFilter[] extensions)
        {
            Console.WriteLine(title + " (" + string.Join("; ", extensions.Select(f => f.Name + ": " + string.Join(", ", f.Extensions))) + ")");
            return Console.In.ReadLine() ?? "";
        }
    }
}
