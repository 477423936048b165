// Stand-in for the Crosstales file dialog asset (not here): the dialog prints what it asks for and
// the host answers it with Pick.
using System;
using System.IO;
using System.Linq;

namespace Crosstales.Common.Util
{
    public class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Extensions = filterExtensions;
        }
    }

    public class FileBrowser : Common.Util.Singleton<FileBrowser>
    {
        public bool AllowSyncCalls;
        public event Action<bool, string, string[]> OnOpenFilesComplete;
        private ExtensionFilter[] openFilters;

        public void OpenSingleFileAsync(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            openFilters = extensions;
            Console.WriteLine($"{title} ({string.Join(", ", extensions.SelectMany(e => e.Extensions))}): answer with pick PATH");
        }

        // A file whose extension is in none of the filters comes back as not selected.
        public void Pick(string path)
        {
            if (openFilters == null)
            {
                Console.WriteLine("no file dialog is open");
                return;
            }
            string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            bool selected = openFilters.Any(f => f.Extensions.Contains(extension));
            openFilters = null;
            OnOpenFilesComplete?.Invoke(selected, selected ? path : "", selected ? new[] { path } : new string[0]);
        }
    }
}
