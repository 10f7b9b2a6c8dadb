/*
 * Settings repository contract that adds a lookup of one setting by name.
 */
using DB.Repository;
using SoldeLor.DB.Models;

namespace SoldeLor.DB.Repository
{
    public interface ISettingRepository : IRepository<Setting>
    {
        Setting GetByName(string name);
    }
}
