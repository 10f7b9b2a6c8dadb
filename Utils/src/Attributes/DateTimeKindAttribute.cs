using System;

namespace Utils.Attributes
{
    /// <summary>
    /// Marks a DateTime property whose stored value is to be read back with this Kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DateTimeKindAttribute : Attribute
    {
        public DateTimeKind Kind { get; }

        public DateTimeKindAttribute(DateTimeKind kind)
        {
            Kind = kind;
        }
    }
}
