using System;
using System.ComponentModel.DataAnnotations;

namespace DB.Models
{
    /// <summary>
    /// Base of every stored row: a string primary key, filled with a new GUID when the row is
    /// added without one.
    /// </summary>
    [Serializable]
    public abstract class Entity : IEntity
    {
        [Key]
        public string ID { get; set; }
    }
}
