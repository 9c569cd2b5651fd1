// Stand-in for the block IDE's Hetu.IDE.CreativeProjectFile (the block IDE is not here): the saved
// text of a project or solution, with its MD5, that can be written to and read from a file.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Hetu.IDE
{
    /// <summary>The saved text of a project or solution and its MD5.</summary>
    public class CreativeProjectFile
    {
        /// <summary>The file name (may be empty).</summary>
        public string fileName = string.Empty;

        /// <summary>The saved text.</summary>
        public string text = string.Empty;

        /// <summary>The MD5 of the text's UTF-8 bytes, in lower-case hex.</summary>
        public string md5 = string.Empty;

        /// <summary>A file holding <paramref name="text"/>.</summary>
        public static CreativeProjectFile FromText(string text, string fileName = "")
        {
            var file = new CreativeProjectFile { fileName = fileName ?? string.Empty };
            file.SetText(text);
            return file;
        }

        /// <summary>Sets the text and recomputes the MD5.</summary>
        public void SetText(string value)
        {
            text = value ?? string.Empty;
            md5 = ComputeMD5(text);
        }

        private static string ComputeMD5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
