/*
 * A named text setting among this machine's local entities.
 */
namespace DB.Client.Entity.Local
{
    public class LocalSetting : DB.Models.Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
