/*
 * Declares the local setting repository: read a named setting given a default value, and update a
 * named setting's value.
 */
using DB.Client.Entity.Local;
using DB.Repository;

namespace DB.Client.Repository.Local
{
    public interface ILocalSettingRepository : IRepository<LocalSetting>
    {
        string GetOrUpdateSettingByName(string settingName, string defaultValue);
        void UpdateSettingByName(string settingName, string newValue);
    }
}
