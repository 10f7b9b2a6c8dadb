using System;
using Logging;

namespace IO.Path
{
   /// <summary>
   /// Base for paths bound to a root folder. Equality and hashing use Key and Parent.Key only, so
   /// Root is ignored when comparing.
   /// </summary>
   public abstract class Path : IPath
   {
      private IPath parent;

      protected string root = "";
      protected object syncRoot = new Object();
      private bool? isSafePath;

      /// <summary>
      /// create an object that represents an absolute path
      /// </summary>
      protected Path() {}

      public string Root { get { return root; } }

      public abstract IRelativePath ToRelativePath();
      
      protected abstract IPath GetNewPathInstance(string root, string absolutePath);

      /// <summary>
      /// a key for the relative path of the path.
      /// </summary>
      /// <value>lower case representation of the relative path</value>
      public virtual string Key { get; protected set; }

      /// <summary>
      /// the name of the path.
      /// </summary>
      /// <value>the name of the path</value>
      public virtual string Name { get; protected set; }

      /// <summary>
      /// the path relative to the root
      /// </summary>
      /// <value>the path relative to the root</value>
      public virtual string Relative { get; protected set; }

      /// <summary>
      /// the absolute path including the root path
      /// </summary>
      /// <value>the absolute path including the root path</value>
      public virtual string Absolute { get; protected set; }

      /// <summary>
      /// determine if the path is valid and safe to use
      /// </summary>
      public virtual bool IsSafePath
      {
         get
         {
            if (!isSafePath.HasValue)
            {
               // Computed from Relative, not Absolute, so the root folder itself is never checked
               // for unsafe characters.
               isSafePath = PathHelper.IsSafePath(Relative);
            }
            return isSafePath.Value;
         }
      }

      /// <summary>
      /// the parent path as an object
      /// </summary>
      /// <value>the parent path</value>
      public virtual IPath Parent
      {
         get
         {
            if (parent == null)
            {
               // Parent is built lazily, so a chain of parents is only materialised as far as
               // callers walk it.
               parent = CreateParent();
            }
            return parent;
         }
         protected set { parent = value; }
      }

      /// <summary>
      /// initialze the path object using an absolute path
      /// </summary>
      protected virtual void InitializeFromAbsolute(string root, string absolutePath)
      {
         Absolute = PathHelper.NormalizeAbsolutePath(absolutePath);
         this.root = root;
         // Absolute is normalized first so the root prefix can be stripped from it.
         Relative = PathHelper.GetRelativePath(root, Absolute);
         Key = GetKey();
         Name = PathHelper.GetName(Relative);
      }

      /// <summary>
      /// initialze the path object using a relative path.  The relative path
      /// must be relative to the root path
      /// </summary>
      protected virtual void InitializeFromRelative(string root, string relativePath)
      {
         Relative = PathHelper.NormalizeRelativePath(relativePath);
         this.root = root;
         // Absolute is built from the raw relativePath, while Relative uses the normalized one, so
         // stray separators are collapsed only by NormalizeAbsolutePath.
         Absolute = PathHelper.NormalizeAbsolutePath(root + System.IO.Path.DirectorySeparatorChar + relativePath);
         Key = GetKey();
         Name = PathHelper.GetName(Relative);
      }

      protected virtual string GetKey()
      {
         // Lower-casing makes Key case-insensitive; "Docs\A" and "docs\a" get the same key.
         return Relative.ToLower();
      }

      private IPath CreateParent()
      {
         if (parent == null)
         {
            lock (syncRoot)
            {
               // Checked again inside the lock so two threads racing past the outer check create
               // only one parent instance.
               if (parent == null)
               {
                  var newParent = PathHelper.GetParent(Absolute);
                  parent = GetNewPathInstance(root, newParent);
               }
            }
         }
         return parent;
      }

      public override bool Equals(object obj)
      {
         if (obj == null) return false;
         var p = obj as Path;
         if (p == null) return false;
         return Equals(p);
      }

      public bool Equals(Path p)
      {
         if (p == null) return false;
         if (p.Key != Key) return false;
         // Calling Parent here can create parent objects as a side effect of comparing.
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
         return "[Root:" + root + "][Relative:" + Relative + "]";
      }

      public override int GetHashCode() //Override GetHashCode as required for the Distinct() overload based on IEqualityComparer<T>
      {
         unchecked // Overflow is fine, just wrap
         {
            int hash = 17;
            // Uses Key and Parent.Key, matching Equals, so equal paths hash alike.
            hash = hash * 23 ^ Key.GetHashCode();
            hash = hash * 23 ^ Parent.Key.GetHashCode();
            return hash;
         }
      }
   }
}
