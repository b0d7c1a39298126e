using System.IO;

namespace Pelbenor.Common.HelpLib
{
    /// <summary>A file on disk, as the document archive takes it in.</summary>
    public class PELBENORFileInfo
    {
        private readonly FileInfo _file;

        public PELBENORFileInfo(string path)
        {
            _file = new FileInfo(path);
        }

        public string Name => _file.Name;

        public string GetFullName() => _file.FullName;

        public long GetLength() => _file.Length;

        /// <summary>The path itself when no file has it, else the first free "name (n).ext" beside it.</summary>
        public static string ChangeNameIfExist(string path)
        {
            string candidate = path;
            for (int n = 1; File.Exists(candidate); n++)
                candidate = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)} ({n}){Path.GetExtension(path)}");
            return candidate;
        }
    }
}
