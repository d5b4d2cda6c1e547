using System.IO;

namespace FairyEngine
{
    /// <summary>
    /// A collection of helper methods for file and path handling.
    /// </summary>
    public class FileHelpers
    {
        /// <summary>
        /// Gets a new, free file name for a file (in order to not overwrite existing files).
        /// </summary>
        /// <param name="path">The directory to search in.</param>
        /// <param name="filename">The base filename.</param>
        /// <param name="extension">The extension, in the form of ".ext"</param>
        /// <returns>
        /// A new filename in the form of filename + 4 digits + extension with the
        /// highest number found. If the path does not exist (or something goes wrong),
        /// the filename is returned.
        /// </returns>
        public static string NewFilename(string path, string filename, string extension)
        {
            try
            {
                // The file name pattern also matches names whose remaining text is not a number;
                // those are skipped below.
                string[] files = Directory.GetFiles(string.IsNullOrEmpty(path) ? "." : path, filename + "*" + extension);
                int highestNumber = 0;
                foreach (string file in files)
                {
                    string head = Path.GetFileNameWithoutExtension(file);
                    string number = head.Substring(filename.Length);
                    try
                    {
                        // Non-numeric suffixes throw and are ignored, e.g. "shot0012b".
                        int nr = int.Parse(number);
                        if (nr > highestNumber)
                        {
                            highestNumber = nr;
                        }
                    }
                    catch
                    {
                    }
                }

                // Example: with "shot0003" present, the result is "shot0004" plus the extension.
                return Path.Combine(path ?? "", string.Format("{0}{1:0000}{2}", filename, highestNumber + 1, extension));
            }
            catch
            {
            }

            // A missing directory or any other failure gives the bare name, which may overwrite an
            // existing file.
            return Path.Combine(path ?? "", filename + extension);
        }
    }
}
