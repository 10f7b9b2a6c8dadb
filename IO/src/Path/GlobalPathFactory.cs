/*
 * Holds process-wide rootless and relative path factories in static properties; SetFactories must
 * run before GetRootless or GetRelative, which otherwise return null.
 */
namespace IO.Path
{
   public static class GlobalPathFactory
   {
      private static IRootlessPathFactory RootlessPathFactory { get; set; }
      private static IRelativePathFactory RelativePathFactory { get; set; }
      
      /// <summary>
      /// Replaces both factories at once; a later call overwrites them for every caller.
      /// </summary>
      public static void SetFactories(IRootlessPathFactory pRootlessPathFactory, IRelativePathFactory pRelativePathFactory)
      {
         RootlessPathFactory = pRootlessPathFactory;
         RelativePathFactory = pRelativePathFactory;
      }
      
      public static IRootlessPathFactory GetRootless()
      {
         return RootlessPathFactory;
      }
      
      public static IRelativePathFactory GetRelative()
      {
         return RelativePathFactory;
      }
   }
}
