/*
 * Implements the settings repository over the generic base and the shared context.
 */
using System.Linq;
using DB.Data;
using SoldeLor.DB.Models;

namespace SoldeLor.DB.Repository
{
    public class SettingRepository : global::DB.Repository.Repository<Setting>, ISettingRepository
    {
        public SettingRepository(IBraberiaContext context) : base(context)
        {
        }

        public Setting GetByName(string name)
        {
            // Returns the first setting whose name matches, or null when none does. Any further
            // matches are ignored.
            return Find(s => s.Name == name).FirstOrDefault();
        }
    }
}
