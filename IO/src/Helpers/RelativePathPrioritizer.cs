/*
 * Applies the PathPrioritizer reduction to relative paths, building new ones with an
 * IRelativePathFactory. KeepRelevantRecursivePaths splits entries by tag: Folder paths are
 * deduplicated so none sits under another kept path, RootFolder paths shrink to their first
 * segment, and Folder paths inside a trunk are removed. An empty key is the root and replaces the
 * whole result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IO.Path;

namespace IO.Helpers
{
   public class RelativePathPrioritizer
   {
      /// <summary>
      /// Builds only the root path and trunk paths.
      /// </summary>
      private IO.Path.IRelativePathFactory pathFactory;
      
      public RelativePathPrioritizer(IRelativePathFactory pathFactory)
      {
         this.pathFactory = pathFactory;
      }

      public List<IRelativePath> KeepRelevantRecursivePaths(Dictionary<IRelativePath, PathPrioritizerOptions> paths)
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

         // Seeded with trunks so they precede uncovered Folder paths in the output.
         List<IRelativePath> result = new List<IRelativePath>(trunkPaths);


         // don't do anything if root folder found
         if (distinctPaths.Count == 1 && String.IsNullOrEmpty(distinctPaths[0].Key))
         {
            // A root among Folder entries returns before the trunk root check, discarding all
            // trunks.
            return distinctPaths;
         }

         if (trunkPaths.Count == 1 && String.IsNullOrEmpty(trunkPaths[0].Key))
         {
            return trunkPaths;
         }

         foreach (var path in distinctPaths)
         {
            //is path covered in trunk paths
            var folderKey = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);
            // Both sides end with a separator, so trunk x covers x\y but not xy\z. Example: trunk
            // src and Folder paths src\lib and doc give [src, doc].
            if (trunkPaths.FirstOrDefault(tl => folderKey.StartsWith(IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(tl.Key))) == null)
            {
               //path is not covered by trunk path - add it
               result.Add(path);
            }
         }

         return result;
      }

      public List<IRelativePath> KeepDistinctRecursivePaths(List<IRelativePath> paths)
      {
         // Maps separator-terminated keys to the original objects, so segment-aware prefix tests
         // run on keys while the caller gets its own instances back.
         Dictionary<String, IRelativePath> distinctPaths = new Dictionary<string, IRelativePath>();
         foreach (IRelativePath path in paths)
         {

            String pathWithSeparator = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);

            if (String.IsNullOrEmpty(path.Key))
            {
               // Stops at the first empty key, even late in the list, and returns a new root path.
               return new List<IRelativePath> { pathFactory.Create("") };
            }

            if (distinctPaths.Count == 0)
            {
               distinctPaths.Add(pathWithSeparator, path);
            }
            else
            {

               // Entries at or below the new path, including its own duplicate; all are removed
               // and the new path takes their place.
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
                  // The trailing separator lets IndexOf succeed, giving the first segment, e.g.
                  // src for src\lib\.
                  string baseFolder = pathWithSeparator.Substring(0, firstSep);
                  baseFolder = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(baseFolder);

                  // Only entries under the same first segment can hold an ancestor of the new
                  // path.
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
                     if (!foundParent)
                     {
                        // Example: kept src\lib, new src\lib\x has that parent and is skipped; new
                        // src\test has none and is added.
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

      public List<IRelativePath> KeepTopLevelRecursivePaths(List<IRelativePath> paths)
      {
         List<IRelativePath> distinctPaths = new List<IRelativePath>();
         List<String> rootLevelPaths = new List<string>();

         foreach (IRelativePath path in paths)
         {
            if (path.Key == "")
            {
               // Returns the empty-key input itself, not a factory path, and drops trunks gathered
               // so far.
               return new List<IRelativePath> { path };
            }

            String pathWithSeparator = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path.Key);

            int firstSep = pathWithSeparator.IndexOf(System.IO.Path.DirectorySeparatorChar);
            string trunk = pathWithSeparator.Substring(0, firstSep);

            // Collects each distinct first segment once, in first-seen order: src\a, src\b and doc
            // yield src and doc.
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
            distinctPaths.Add(pathFactory.Create(rootLevelPath));
         }

         return distinctPaths;
      }
   }
}
