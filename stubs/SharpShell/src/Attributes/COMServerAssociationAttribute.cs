// Stand-in for SharpShell.Attributes.COMServerAssociationAttribute of the SharpShell library.
using System;
using System.Collections.Generic;

namespace SharpShell.Attributes
{
    /// <summary>
    /// Names the shell items a server is registered for (read by the registration, not at run
    /// time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }

        public IEnumerable<string> Associations { get; }
    }
}
