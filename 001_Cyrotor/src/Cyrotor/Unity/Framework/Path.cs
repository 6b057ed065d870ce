/*
 * Static helpers for file paths in the Unity project: a cached project root derived from
 * Application.dataPath, resolution of relative paths against it, removal of "segment/.." pairs,
 * computation of a relative path between two locations, and file listing. CleanPath and
 * MakeRelative share one regular expression, and unit test methods registered with the project's
 * test attribute pin the expected outputs.
 */
#region Using Directives

using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Cyrotor.Test;
using UnityEngine;

#endregion

namespace Cyrotor.Unity.Framework
{
    public static class Path
    {
        #region Fields

        /// <summary>
        /// Filled by FullPath on its first read and empty until then.
        /// </summary>
        private static string fullPath;

        #endregion
        
        #region Unit tests methods
        
        [UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_MakeRelativeToAssetPath()
        {
            string fullPath = GetFullPath("Public/Audio/");
            string relativePath = MakeRelativeToAssetPath(fullPath);
            
            Assert.AreEqual(@"..\Public\Audio\", relativePath, System.StringComparison.OrdinalIgnoreCase);
        }

        [UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_MakeRelative()
        {
            Assert.AreEqual(@"..\..\", MakeRelative(@"C:\test\path1\path2\", @"C:\test\"), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual(@"D:\", MakeRelative(@"C:\test\path1\path2\", @"D:\"), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual(@"", MakeRelative(@"C:\test\", @"C:\test\"), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual(@"..\pathA", MakeRelative(@"C:\test\path1\path2\", @"C:\test\path1\pathA"), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual(@"..\..\", MakeRelative("C:/test/path1/path2/", @"C:\TEST\"), System.StringComparison.OrdinalIgnoreCase);

            // add the last directory separator by default
            Assert.AreEqual(@"..\..\", MakeRelative(@"C:\test\path1\path2", @"C:\test\"), System.StringComparison.OrdinalIgnoreCase);
        }

        [UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_CleanPath()
        {
            Assert.AreEqual("C:/test/path1/path2/", CleanPath(@"C:\test\toto\..\path1\toto\..\..\path1\path2\", true), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual("C:/test/path1/path2/", CleanPath(@"C:\test\path1\..\path1\path2\", false), System.StringComparison.OrdinalIgnoreCase);
            Assert.AreEqual("C:/test/path1/../path1/path2/", CleanPath(@"C:\test\toto\..\path1\toto\..\..\path1\path2\", false), System.StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region public methods

        public static string FullPath
        {
            get
            {
                if (string.IsNullOrEmpty(Path.fullPath))
                {
                    // Application.dataPath points at the Assets folder, so appending "/.." and
                    // cleaning gives the folder above it, written with forward slashes.
                    fullPath = CleanPath(UnityEngine.Application.dataPath + "/..", true);
                }
                return fullPath;
            }
        }

        public static string CleanPath(string path, bool full = true)
        {
            if (path == null)
                throw new System.ArgumentNullException("path");

            // Backslashes become forward slashes first because the regex recognizes only '/'.
            path = path.Replace('\\', '/');
            string cleanPath = path;

            // Each Replace pass removes non-overlapping "/name/.." pairs, and with full the loop
            // repeats until nothing changes. Example:
            // "C:/test/toto/../path1/toto/../../path1/path2/" becomes
            // "C:/test/path1/../path1/path2/" after one pass and "C:/test/path1/path2/" after the
            // second; a call with full false stops after the first pass.
            do
            {
                path = cleanPath;
                cleanPath = relativePathCleaner.Replace(path, string.Empty);
            }
            while (full && cleanPath != path);

            // Collapsing a drive's only child, as in "C:/test/.." to "C:", would leave a bare
            // drive, so a slash is restored to give "C:/".
            if (cleanPath.EndsWith(":"))
                cleanPath += '/';

            return cleanPath;
        }

        public static string GetFullPath(string path)
        {
            // Rooted paths come back unchanged; others are joined to the project root with '/'.
            if (System.IO.Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.FullPath + "/" + path;
        }

        public static string[] GetFiles(string directory, bool recursively = false)
        {
            if (directory == null)
                throw new System.ArgumentNullException("directory");
            // The recursive listing returns each directory's files before descending into its
            // subdirectories.
            if (recursively)
            {
                System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
                GetFilesRecursively(directory, ref files);
                return files.ToArray();
            }
            return System.IO.Directory.GetFiles(directory);
        }

        public static string MakeRelative(string directory, string path, bool cleanPath = false)
        {
            if (directory == null)
                throw new System.ArgumentNullException("directory");
            if (path == null)
                throw new System.ArgumentNullException("path");

            // use the current platform directory separator whatever the given string might have
            directory = directory.Replace(System.IO.Path.DirectorySeparatorChar == '\\' ? '/' : '\\', System.IO.Path.DirectorySeparatorChar);
            // Both strings are converted to the platform separator, so the comparison below
            // ignores which slash each caller used.
            path = path.Replace(System.IO.Path.DirectorySeparatorChar == '\\' ? '/' : '\\', System.IO.Path.DirectorySeparatorChar);

            // uniformize the directory separator at the end
            if (!directory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                directory += System.IO.Path.DirectorySeparatorChar;

            // extract common sub-path names
            int relativeLength = 0;
            // Index of the last separator inside the shared prefix; the part of path after it is
            // what follows the "..\" steps.
            int lastCommonSeparator = -1;
            // Characters are compared case-insensitively, stopping at the first difference.
            // Example: directory "C:\test\path1\path2\" and path "C:\test\path1\pathA" share
            // "C:\test\path1\path", so lastCommonSeparator is 13.
            for (; relativeLength < directory.Length && relativeLength < path.Length; ++relativeLength)
            {
                if (char.ToLowerInvariant(directory[relativeLength]) != char.ToLowerInvariant(path[relativeLength]))
                    break;
                if (directory[relativeLength] == System.IO.Path.DirectorySeparatorChar)
                    lastCommonSeparator = relativeLength;
            }

            // the directory is not included
            if (relativeLength == 0)
                return path;

            // it is the same directory (too bad it has a different name case)
            if (relativeLength == directory.Length && relativeLength == path.Length)
                return string.Empty;

            // build the result with the remaining path
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Each separator left in directory after the shared prefix is one level to climb. In
            // the example the remainder is "2\", which gives one "..\" followed by
            // path.Substring(14), "pathA", for "..\pathA".
            for (; relativeLength < directory.Length; ++relativeLength)
            {
                if (directory[relativeLength] == System.IO.Path.DirectorySeparatorChar)
                {
                    result.Append("..");
                    result.Append(System.IO.Path.DirectorySeparatorChar);
                }
            }
            if (result.Length == 0 && path.Length - 1 == lastCommonSeparator)
                return "." + System.IO.Path.DirectorySeparatorChar;

            // add the rest of the path
            string value = result + path.Substring(lastCommonSeparator + 1);

            if (cleanPath)
                value = relativePathCleaner.Replace(value, string.Empty);

            return value;
        }

        public static string MakeRelativeToAssetPath(string path, bool cleanPath = false)
        {
            // The Assets folder under the project root is the base, as in the unit test that
            // expects "..\Public\Audio\" for "Public/Audio/".
            string assetPath = Path.GetFullPath("Assets");

            string relativePath = MakeRelative(assetPath, path, cleanPath);

            Diagnostics.Log("Path '{0}' made relative to working directory '{1}', result: '{2}'.", path, assetPath, relativePath);

            return relativePath;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Depth-first; one list is shared by all recursive calls and filled in place.
        /// </summary>
        private static void GetFilesRecursively(string directory, ref System.Collections.Generic.List<string> files)
        {
            if (files == null)
                throw new System.ArgumentNullException("files");

            string[] currentFiles = System.IO.Directory.GetFiles(directory);
            for (int i = 0; i < currentFiles.Length; i++)
                files.Add(currentFiles[i]);

            string[] nestedDirectories = System.IO.Directory.GetDirectories(directory);
            for (int i = 0; i < nestedDirectories.Length; i++)
                GetFilesRecursively(nestedDirectories[i], ref files);
        }
        #endregion

        #region private and internal fields

        #region path
        // whatever/bob/../ => whatever
        // whatever/bob/.. => whatever
        private static Regex relativePathCleaner = new Regex(@"\/(?!\.\.\/)[^\/]*[^:]\/\.\.");

        #endregion

        #endregion
    }
}
