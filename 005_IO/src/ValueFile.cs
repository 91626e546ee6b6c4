using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace IO
{
    /// <summary>
    /// Static class containing functions that we use to read and write value files.
    /// </summary>

    public static class ValueFile
    {
        /// <summary>
        /// Use this function to write to text and create a file.
        /// </summary>
        /// <param name="path">The specified file path you're trying to save.</param>
        /// <param name="value">The value to associate with the path.</param>
        /// <returns>
        /// Returns the task status of this function.
        /// </returns>
        public static Task Write(string path, string value)
        {
            // ASCII encoding replaces non-ASCII characters with '?', and the file is replaced
            // completely on each write.
            return File.WriteAllTextAsync(path, value, Encoding.ASCII);
        }

        /// <summary>
        /// Another overload of the Write function, but this one is used to write integers to text.
        /// </summary>
        /// <param name="path">The path of the file being savd.</param>
        /// <param name="value">Integer typed value to save to the path.</param>
        /// <returns>
        /// Returns the task status of this function.
        /// </returns>
        public static Task Write(string path, int value)
        {
            return Write(path, $"{value}");
        }

        /// <summary>
        /// Another overload of the Write function, but this one is used to write booleans to text.
        /// </summary>
        /// <param name="path">The path of the file being saved.</param>
        /// <param name="value">Boolean typed value to save to the path.</param>
        /// <returns>
        /// Returns the task status of this function.
        /// </returns>
        public static Task Write(string path, bool value)
        {
            // Booleans are stored as "1" or "0", not "true" or "false".
            return Write(path, value ? "1" : "0");
        }

        /// <summary>
        /// Read the text given a path.
        /// </summary>
        /// <param name="path">The path of the file to read.</param>
        /// <returns>The trimmed file content.</returns>
        public static async Task<string> Read(string path)
        {
            // Surrounding whitespace and newlines are trimmed, so values round-trip even when a
            // file ends with a newline.
            return (await File.ReadAllTextAsync(path, Encoding.ASCII)).Trim();
        }
    }
}
