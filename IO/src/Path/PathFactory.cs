/*
 * Abstract base for path factories: it keeps the root passed to its constructor, readable by
 * callers and changeable only by subclasses, which implement every creation method.
 */
namespace IO.Path
{
   public abstract class PathFactory : IPathFactory
   {
      public PathFactory(string root)
      {
         Root = root;
      }

      public virtual string Root { get; protected set; }

      public abstract IPath CreateFromAbsolutePath(string absolutePath);
      
      public abstract IPath CreateFromRelativePath(string relativePath);
      
      public abstract IPath CreateFromRelativePath(IRelativePath relativePath);
      
      public abstract IRelativePath CreateRelativePath(string relativePath);
      
      public abstract IRelativePathFactory GetRelativePathFactory();
   }
}
