/*
 * Joins any number of path segments, at least two, by folding them from left to right through
 * Path.Combine. The fixed-arity overloads pack their arguments into an array for the params
 * version.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.IO;

    public class PathExtension
    {
        public static PathExtension Instance = new PathExtension();

        public PathExtension()
        {

        }

        public string Combine(string path1, string path2)
        {
            return Combine(new string[] {path1, path2});
        }

        public string Combine(string path1, string path2, string path3)
        {
            return Combine(new string[] { path1, path2, path3 });
        }

        public string Combine(string path1, string path2, string path3, string path4)
        {
            return Combine(new string[] { path1, path2, path3, path4 });
        }

        public string Combine(params string[] paths)
        {
            if (paths.Length < 2)
                throw new ArgumentOutOfRangeException("paths");

            string path = paths[0];
            for (int i = 1; i < paths.Length; i++)
            {
                // A rooted segment restarts the result, so Combine("a", "b", "/x") gives "/x". A
                // null segment makes Path.Combine throw.
                path = System.IO.Path.Combine(path, paths[i]);
            }
            return path;
        }
    }
}
