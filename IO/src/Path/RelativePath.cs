using System;
using Logging;

namespace IO.Path
{
   /// <summary>
   /// Root-free counterpart of Path; Key is the lower-cased normalized relative path.
   /// </summary>
   public abstract class RelativePath : IRelativePath
   {
      protected object syncRoot = new Object();

      private IRelativePath parent;

      private bool? isSafePath;

      /// <summary>
      /// create an object that represents a relative path
      /// </summary>
      protected RelativePath() { }

      protected abstract IRelativePath GetNewPathInstance(string path);

      /// <summary>
      /// a key for the relative path of the path.
      /// </summary>
      /// <value>lower case representation of the relative path</value>
      public virtual string Key { get; protected set; }

      /// <summary>
      /// the path relative to the root
      /// </summary>
      /// <value>the path relative to the root</value>
      public virtual string Path { get; protected set; }

      /// <summary>
      /// the name of the path.
      /// </summary>
      /// <value>the name of the path</value>
      public virtual string Name { get; protected set; }

      /// <summary>
      /// determine if the path is valid and safe to use
      /// </summary>
      public virtual bool IsSafePath
      {
         get
         {
            if (!isSafePath.HasValue)
            {
               // Cached after the first read; Path is only set in Initialize, so the cached result
               // stays valid once Initialize has run.
               isSafePath = PathHelper.IsSafePath(this.Path);
            }
            return isSafePath.Value;
         }
      }

      /// <summary>
      /// the parent path as an object
      /// </summary>
      /// <value>the parent path</value>
      public virtual IRelativePath Parent
      {
         get
         {
            if (parent == null)
            {
               parent = CreateParent();
            }
            return parent;
         }
         protected set { parent = value; }
      }

      /// <summary>
      /// initialze the path object using a relative path.  The relative path
      /// must be relative to the root path
      /// </summary>
      /// <param name="relativePath">a path relative the the root</param>
      protected virtual void Initialize(string relativePath)
      {
         this.Path = PathHelper.NormalizeRelativePath(relativePath);
         Key = GetKey();
         // Name depends on the normalized Path, so Path must be assigned first.
         Name = PathHelper.GetName(this.Path);
      }

      protected virtual string GetKey()
      {
         return this.Path.ToLower();
      }

      private IRelativePath CreateParent()
      {
         if (parent == null)
         {
            lock (syncRoot)
            {
               // Re-checked inside the lock so concurrent callers build a single parent instance.
               if (parent == null)
               {
                  var newParent = PathHelper.GetParent(this.Path);
                  // For a top-level path such as "a", GetParent gives "", so the parent is the
                  // empty relative path.
                  parent = GetNewPathInstance(newParent);
               }
            }
         }
         return parent;
      }

      public override bool Equals(object obj)
      {
         if (obj == null) return false;
         var p = obj as IRelativePath;
         if (p == null) return false;
         return p.Key == Key && p.Parent.Key == Parent.Key;
      }

      public bool Equals(Path p)
      {
         if (p == null) return false;
         if (p.Key != Key) return false;
         if (p.Parent.Key != Parent.Key) return false;
         return true;
      }

      public bool Equals(IPath p)
      {
         if (p == null) return false;
         if (p.Key != Key) return false;
         if (p.Parent.Key != Parent.Key) return false;
         return true;
      }

      public override string ToString()
      {
         return "[Relative:" + this.Path + "]";
      }

      public override int GetHashCode() //Override GetHashCode as required for the Distinct() overload based on IEqualityComparer<T>
      {
         unchecked // Overflow is fine, just wrap
         {
            int hash = 17;
            // Same fields as Equals, so equal instances hash alike.
            hash = hash * 23 ^ Key.GetHashCode();
            hash = hash * 23 ^ Parent.Key.GetHashCode();
            return hash;
         }
      }
   }
}
