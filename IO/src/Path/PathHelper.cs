/*
 * Static helpers that bring path strings into one form and take them apart. Both normalizers turn
 * backslashes into '/', collapse runs of '/', switch to '\\' where that is the platform separator,
 * and apply Unicode normalization. Relative paths lose separators at both ends, absolute paths
 * only at the end. GetRelativePath builds on both normalizers, GetName builds on GetParent, and
 * the prioritizers rely on EnsurePathEndsWithDirectorySeparatorIfNotEmpty for whole-segment prefix
 * tests. The only shared state is the logger and two regexes built once when the type initializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

using IO.File;
using Logging;

namespace IO.Path
{
   public static class PathHelper
   {
      private static readonly ILog log = LogManager.GetClassLogger(typeof(PathHelper));

      /// <summary>
      /// Example: "a//b///c" becomes "a/b/c".
      /// </summary>
      private static readonly Regex repeatingSlashRegex = new Regex("/{2,}");

      private static readonly String strInvalidPathChars = new String(InvalidCharacters);
      /// <summary>
      /// strInvalidPathChars is initialized just above, so the character class is built from the
      /// list InvalidCharacters returns; Regex.Escape keeps each character literal inside the
      /// brackets.
      /// </summary>
      private static readonly Regex invalidCharactersRegex = new Regex("[" + Regex.Escape(strInvalidPathChars) + "]");

      /// <summary>
      /// A fresh array is built on each read, so a caller that changes it affects no other caller.
      /// </summary>
      public static char[] InvalidCharacters
      {
         get { return new char[] { '"', '<', '>', '|', '\0', '\x0001', '\x0002', '\x0003', '\x0004', '\x0005', '\x0006', '\a', '\b', '\t', '\n', '\v', '\f', '\r', '\x000e', '\x000f', '\x0010', '\x0011', '\x0012', '\x0013', '\x0014', '\x0015', '\x0016', '\x0017', '\x0018', '\x0019', '\x001a', '\x001b', '\x001c', '\x001d', '\x001e', '\x001f', '?', '*' }; }
      }

      public static string NormalizeRelativePath(string pPath) 
      {
         try
         {
            if (String.IsNullOrEmpty(pPath))
            {
               return String.Empty;
            }

            // Backslashes become '/' first so the regex can also collapse mixed runs such as
            // "a\\/b" into one separator.
            pPath = pPath.Replace("\\", "/");
            pPath = repeatingSlashRegex.Replace(pPath, "/");
            //conditionally replace '/' with directory
            if (System.IO.Path.DirectorySeparatorChar == '\\')
            {
               pPath = pPath.Replace('/', System.IO.Path.DirectorySeparatorChar);
            }
            // Example where the separator is '\\': "\\a//b\\" becomes "a\\b".
            pPath = pPath.Trim(System.IO.Path.DirectorySeparatorChar);

            if (!pPath.IsNormalized())
            {
               pPath = pPath.Normalize();
            }

            return pPath;
         }
         catch (Exception ex)
         {
            log.Warn("Error: " + ex.Message);
            // pPath holds whatever the steps before the failure produced, so this result may be
            // only partly normalized.
            return pPath.Trim(System.IO.Path.DirectorySeparatorChar);
         }
      }

      public static string GetRelativePath(string root, string fullPath)
      {
         if (String.IsNullOrEmpty(fullPath))
         {
            return "";
         }

         root = NormalizeAbsolutePath(root);
         fullPath = NormalizeAbsolutePath(fullPath);
         String result = fullPath;

         if (!String.IsNullOrEmpty(root))
         {
            // Case is ignored only where the separator is '\\'. The second test stops root "C:\\a"
            // from matching "C:\\ab\\x". Example: root "C:\\a" and full path "C:\\a\\b" give
            // "\\b", which is trimmed to "b"; a full path equal to the root gives "".
            if (fullPath.StartsWith(root, System.IO.Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
                && (fullPath.Length == root.Length || fullPath[root.Length] == System.IO.Path.DirectorySeparatorChar))
            {
               result = fullPath.Substring(root.Length, fullPath.Length - root.Length);
            }
            else
            {
               // For a path outside the root, the result stays the whole full path, normalized as
               // if it were relative.
               log?.Warn("Attempted to GetRelativePath for FullPath [" + fullPath + "] and Root: [" + root + "]. But the FullPath is not in that root?");
            }
         }

         return NormalizeRelativePath(result);
      }

      public static string NormalizeAbsolutePath(string path)
      {
         path = path.Replace("\\", "/");
         path = repeatingSlashRegex.Replace(path, "/");
         //conditionally replace '/' with directory
         if (System.IO.Path.DirectorySeparatorChar == '\\')
         {
            path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);
         }

         // Only the end is trimmed, so the leading separator of an absolute path such as "/usr"
         // survives.
         path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);

         if (!path.IsNormalized())
         {
            path = path.Normalize();
         }

         return path;
      }

      public static bool IsFile(string fullPath)
      {
         System.IO.FileAttributes attributes = File.File.GetAttributes(fullPath);

         return !attributes.HasFlag(System.IO.FileAttributes.Directory);
      }

      public static bool IsSafePath(string path)
      {
         if (String.IsNullOrEmpty(path))
         {
            return true;
         }

         // Checks run on the backslash form so "../" and "..\\" are caught alike. Example:
         // "a/../b" becomes "a\\..\\b" and is rejected, and "a/.." fails the trailing-dot test.
         path = path.Replace('/', '\\');

         if (path.Contains(@"..\"))
         {
            return false;
         }

         if (path.EndsWith("."))
         {
            return false;
         }

         if (invalidCharactersRegex.IsMatch(path))
         {
            return false;
         }

         return true;
      }

      public static string GetParent(string path)
      {
         string result = string.Empty;
         path = path.Replace('/', System.IO.Path.DirectorySeparatorChar);
         path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar); //remove any trailing
         // Example: "a/b/c/" is trimmed to "a/b/c" in platform form, giving parent "a/b"; a path
         // with no separator has parent "".
         if (path.Contains(System.IO.Path.DirectorySeparatorChar))
         {
            int i = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            //because the path does not end with '/', just start
            //at the end and move back the number of characters                  
            result = path.Substring(0, i);
         }
         else
         {
            result = "";
         }

         return result;
      }

      public static string GetName(string path)
      {
         string parent = GetParent(path);
         string newName = path;
         // With no parent, the whole path is normalized and used as the name. Example: "a\\b\\c"
         // has parent "a\\b", so the name is "c".
         if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(parent))
         {
            if (!parent.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
               parent += System.IO.Path.DirectorySeparatorChar;
            }
            newName = path.Substring(parent.Length, path.Length - parent.Length);
         }

         return NormalizeRelativePath(newName);
      }

      public static List<string> GetAllPathsInPath(string path)
      {
         List<string> result = new List<string>();

         // Only '/' splits here, and each step is normalized into a growing path. Example where
         // the separator is '\\': "a/b/c" gives "a", "a\\b", "a\\b\\c". A leading "/" adds ""
         // first.
         string[] paths = path.Split('/');
         string newpath = "";
         foreach (var p in paths)
         {
            newpath += "/" + p;
            newpath = NormalizeRelativePath(newpath);
            result.Add(newpath);
         }

         return result;
      }

      /// <summary>
      /// append a '\\' or equivalent to the path if it doesn't end with a directory separator
      /// </summary>
      /// <param name="path">a path to enforce a separator at the end</param>
      /// <returns></returns>
      public static string EnsurePathEndsWithDirectorySeparatorIfNotEmpty(string path)
      {
         // Empty stays empty, so the root key "" remains a prefix of every key in the
         // prioritizers' StartsWith tests.
         if (String.IsNullOrEmpty(path))
         {
            return "";
         }

         String sep = String.Format("{0}", System.IO.Path.DirectorySeparatorChar);
         if (!path.EndsWith(sep))
         {
            path += sep;
         }

         return path;
      }

      public static string EnsurePathDoesNotEndsWithDirectorySeparator(string path)
      {
         if (String.IsNullOrEmpty(path))
         {
            return "";
         }

         String sep = String.Format("{0}", System.IO.Path.DirectorySeparatorChar);
         if (path.EndsWith(sep))
         {
            // Only one trailing separator is removed, so "a\\\\" becomes "a\\".
            path = path.Remove(path.Length - 1, 1);
         }

         return path;
      }

      public static List<IPath> GetInvalidCharPaths(List<IPath> paths)
      {
         List<IPath> result = new List<IPath>();
         foreach (var path in paths)
         {
            // Each path is tested against the whole character list, and matches keep their input
            // order.
            if (InvalidCharacters.Any(c => path.Absolute.Contains(c)))
            {
               result.Add(path);
            }
         }

         return result;
      }
   }
}
