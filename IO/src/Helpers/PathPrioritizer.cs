/*
 * Reduces tagged folder paths to a minimal list for recursive work. Folder entries go through
 * KeepDistinctRecursivePaths, which drops any path lying under another kept one. RootFolder
 * entries go through KeepTopLevelRecursivePaths, which cuts each to its first segment. Folder
 * paths under one of those trunks are then dropped, and an empty key stands for the root and
 * overrides everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IO.Path;

namespace IO.Helpers
{
   public class PathPrioritizer
   {
      /// <summary>
      /// Used only to build new paths: the root path and each first-segment trunk.
      /// </summary>
      private IO.Path.IPathFactory pathFactory;
      
      public PathPrioritizer(IPathFactory pathFactory)
      {
         this.pathFactory = pathFactory;
      }

      public List<IPath> KeepRelevantRecursivePaths(Dictionary<IPath, PathPrioritizerOptions> paths)
      {
         //prepare all folders and FolderTrees
         var folders = paths
            .Where(kv => kv.Value == PathPrioritizerOptions.Folder)
            .Select(kv => kv.Key);

         var folderTrees = paths
            .Where(kv => kv.Value == PathPrioritizerOptions.RootFolder)
            .Select(kv => kv.Key);

         var distinctPaths = KeepDistinctRecursivePaths(folders.ToList());
         var trunkPaths = KeepTopLevelRecursivePaths(folderTrees.ToList());

         // Trunks lead the result and uncovered Folder paths follow; an empty dictionary yields an
         // empty list.
         List<IPath> result = new List<IPath>(trunkPaths);


         // don't do anything if root folder found
         if (distinctPaths.Count == 1 && String.IsNullOrEmpty(distinctPaths[0].Key))
         {
            // Checked before the trunk root, so a root Folder entry wins and trunks are discarded.
            return distinctPaths;
         }
         
         if (trunkPaths.Count == 1 && String.IsNullOrEmpty(trunkPaths[0].Key))
         {
            return trunkPaths;
         }

         // Both keys get a trailing separator before the prefix test, so trunk "ab" does not
         // cover "abc\x" but covers "ab" itself.
         foreach (var path in distinctPaths)
         {
            //is path covered in trunk paths
            var folderKey = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);
            // Example: trunk a with Folder paths a\b and c\d: a\b\ starts with a\ and is skipped,
            // c\d\ is kept, giving [a, c\d].
            if (trunkPaths.FirstOrDefault(tl => folderKey.StartsWith(IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(tl.Key))) == null)
            {
               //path is not covered by trunk path - add it
               result.Add(path);
            }
         }

         return result;
      }

      public List<IPath> KeepDistinctRecursivePaths(List<IPath> paths)
      {
         // Keys carry a trailing separator so prefix tests match whole segments; a repeated input
         // matches its own key below and is re-added, not added twice.
         Dictionary<String, IPath> distinctPaths = new Dictionary<string, IPath>();
         foreach (IPath path in paths)
         {

            String pathWithSeparator = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);

            if (String.IsNullOrEmpty(path.Key))
            {
               // An empty key at any position discards earlier results and returns a fresh root
               // path.
               return new List<IPath> { pathFactory.CreateFromRelativePath("") };
            }

            if (distinctPaths.Count == 0)
            {
               distinctPaths.Add(pathWithSeparator, path);
            }
            else
            {

               // Entries equal to or beneath the new path; they are replaced by it.
               var startsWithMatch = distinctPaths.Where(kv => kv.Key.StartsWith(pathWithSeparator)).ToList();

               if (startsWithMatch.Count > 0)
               {
                  foreach (var match in startsWithMatch)
                  {
                     distinctPaths.Remove(match.Key);
                  }
                  distinctPaths.Add(pathWithSeparator, path);
                  continue;
               }
               else
               {

                  // add the distinct based on a common trunk only if the trunk is missing
                  int firstSep = pathWithSeparator.IndexOf(System.IO.Path.DirectorySeparatorChar);
                  string baseFolder = pathWithSeparator.Substring(0, firstSep);
                  baseFolder = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(baseFolder);

                  // Any ancestor must share the first segment, so only those entries are searched
                  // for a parent.
                  var baseFoldersWithMatch = distinctPaths.Where(kv => kv.Key.StartsWith(baseFolder)).ToList();

                  if (baseFoldersWithMatch.Count > 0)
                  {
                     bool foundParent = false;
                     foreach (var basePath in baseFoldersWithMatch)
                     {
                        var parent = basePath.Value;

                        if (pathWithSeparator.StartsWith(IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(parent.Key)))
                        {
                           foundParent = true;
                           break;
                        }
                     }
                     // Example: with a\b kept, a\b\e finds parent a\b and is skipped; a\d shares
                     // only segment a and is added.
                     if (!foundParent)
                     {
                        distinctPaths.Add(pathWithSeparator, path);
                     }
                     continue;
                  }
               }

               //just add if not in parents
               distinctPaths.Add(pathWithSeparator, path);

            }
         }

         return distinctPaths.Select(kv => kv.Value).ToList();
      }

      public List<IPath> KeepTopLevelRecursivePaths(List<IPath> paths)
      {
         List<IPath> distinctPaths = new List<IPath>();
         List<String> rootLevelPaths = new List<string>();

         foreach (IPath path in paths)
         {
            // An empty key returns that same path object alone, dropping trunks found so far.
            if (path.Key == "")
            {
               return new List<IPath> { path };
            }

            String pathWithSeparator = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);

            int firstSep = pathWithSeparator.IndexOf(System.IO.Path.DirectorySeparatorChar);
            string trunk = pathWithSeparator.Substring(0, firstSep);

            // Each trunk is kept once, in first-seen order, by exact key text: a\b, a\c and d give
            // trunks a and d, returned as new factory paths.
            if (rootLevelPaths.Count == 0)
            {
               rootLevelPaths.Add(trunk);
            }
            else if (!rootLevelPaths.Contains(trunk))
            {
               rootLevelPaths.Add(trunk);
            }
         }


         foreach (var rootLevelPath in rootLevelPaths)
         {
            distinctPaths.Add(pathFactory.CreateFromRelativePath(rootLevelPath));
         }

         return distinctPaths;
      }
   }
}
