using IO;
using IO.Path;
using System;
using Utils;

namespace Client.Problems.Sync.Solution
{
    public static class ProblemPathStringUtilities
    {
        public static IPath ConstructNewPath(string pNewFileName, IPath pOriginalPath, IPathFactory pPathFactory)
        {
            string newRelativePath = System.IO.Path.Combine(pOriginalPath.Parent.Relative, pNewFileName);
            return pPathFactory.CreateFromRelativePath(newRelativePath);
        }

        /// <summary>
        /// A trailing dot or space is swapped for an underscore, because Windows does not allow
        /// such names; only the last character is checked, so "a. ." becomes "a. _".
        /// </summary>
        public static string ReplaceInvalidCharsInFile(string pFileName)
        {
            string newFileName = ReplaceInvalidCharsInString(pFileName);

            if (newFileName.EndsWith(".") || newFileName.EndsWith(" "))
            {
                newFileName = newFileName.Remove(newFileName.Length - 1);
                newFileName += "_";
            }

            return newFileName;
        }

        private static string ReplaceInvalidCharsInString(string pOriginal)
        {
            string newString = pOriginal;

            foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
            {
                newString = newString.Replace(invalidChar, '_');
            }

            foreach (char invalidChar in System.IO.Path.GetInvalidPathChars())
            {
                newString = newString.Replace(invalidChar, '_');
            }

            // Lone surrogate code units count as invalid on Windows; if the regex fails the string
            // stays as it is.
            if (CurrentEnvironment.Platform == OSPlatform.Windows)
            {
                try
                {
                    // http://www.unicode.org/reports/tr18/#General_Category_Property
                    // A high surrogate not followed by a low one, or a low one not after a high one;
                    // a valid pair (such as an emoji) stays.
                    newString = System.Text.RegularExpressions.Regex.Replace(newString, "[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]", "_");
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }

            return newString;
        }

        public static IPath AppendNumberToPath(IPath pPath, NodeType pNodeType, IPathFactory pPathFactory)
        {
            string newAbsolutePath;

            if (pNodeType == NodeType.File)
            {
                newAbsolutePath = AddNumberToFileName(pPath);
            }
            else
            {
                newAbsolutePath = AddNumberToDirectoryName(pPath);    
            }

            return pPathFactory.CreateFromAbsolutePath(newAbsolutePath);
        }

        /// <summary>
        /// Example file with a case insensitivity conflict:
        /// Relative             Key
        /// /path/to/file.txt	/path/to/file.txt
        /// /path/to/File.txt	/path/to/file.txt
        /// 
        /// This function will solve the problem by renaming one of the files by appending "_v1" to the filename:
        /// /path/to/file.txt     => /path/to/file_v1.txt => /path/to/file.txt
        /// /path/to/File.txt      => /path/to/File.txt
        /// </summary>
        private static string AddNumberToFileName(IPath pFilePath)
        {
            // Tries name_v1, then name_v2 and so on until a free name turns up, for example
            // "report.txt" becomes "report_v1.txt" or, if that exists, "report_v2.txt".
            int initialNumber = 1;
            string extension = System.IO.Path.GetExtension(pFilePath.Absolute);
            string filename = System.IO.Path.GetFileNameWithoutExtension(pFilePath.Absolute);
            string filenameWithIndex = $"{filename}_v{initialNumber}";
            string dirname = System.IO.Path.GetDirectoryName(pFilePath.Absolute);
            string newAbsoluteFilePath = dirname + System.IO.Path.DirectorySeparatorChar + filenameWithIndex + extension;

            // Only files on the local disk are checked, so a remote name can still collide.
            if (System.IO.File.Exists(newAbsoluteFilePath))
            {
                bool pathExist = true;

                while (pathExist)
                {
                    initialNumber++;
                    filenameWithIndex = $"{filename}_v{initialNumber}";
                    newAbsoluteFilePath = dirname + System.IO.Path.DirectorySeparatorChar + filenameWithIndex + extension;
                    pathExist = System.IO.File.Exists(newAbsoluteFilePath);
                }

                return newAbsoluteFilePath;
            }

            return newAbsoluteFilePath;
        }

        /// <summary>
        /// Example directory with a case insensitivity conflict:
        /// Relative                            Key
        /// /path/to/dir/                       /path/to/dir
        /// /path/to/dir/file.txt	            /path/to/dir/file.txt
        /// /path/to/Dir/AnotherFile.txt	    /path/to/dir/anotherfile.txt
        /// 
        /// This function will solve the problem by renaming one of the directories by appending "_v1" to the directoryname:
        /// /path/to/dir              => /path/to/dir
        /// /path/to/dir/file.txt	  => /path/to/dir/file.txt
        /// /path/to/Dir              => /path/to/Dir_v1
        /// /path/to/Dir/AnotherFile.txt => /path/to/Dir_v1/AnotherFile.txt
        /// </summary>
        private static string AddNumberToDirectoryName(IPath pDirectoryPath)
        {
            // Uses the same numbering as for files, checking only for directories; "Dir" becomes
            // "Dir_v1".
            int initialNumber = 1;
            string directoryNameWithNumber = $"{pDirectoryPath.Name}_v{initialNumber}";
            string parentAbsolutePath = System.IO.Path.GetDirectoryName(pDirectoryPath.Absolute);
            string newAbsoluteDirectoryPath = parentAbsolutePath + System.IO.Path.DirectorySeparatorChar + directoryNameWithNumber;

            if (System.IO.Directory.Exists(newAbsoluteDirectoryPath))
            {
                bool pathExist = true;

                while (pathExist)
                {
                    initialNumber++;
                    directoryNameWithNumber = $"{pDirectoryPath.Name}_v{initialNumber}";
                    newAbsoluteDirectoryPath = parentAbsolutePath + System.IO.Path.DirectorySeparatorChar + directoryNameWithNumber;
                    pathExist = System.IO.Directory.Exists(newAbsoluteDirectoryPath);
                }

                return newAbsoluteDirectoryPath;
            }

            return newAbsoluteDirectoryPath;
        }
    }
}
