/*
 * Name/value row for one stored setting, both kept as text.
 */
using DB.Models;

namespace SoldeLor.DB.Models
{
    public class Setting : Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
