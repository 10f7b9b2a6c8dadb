/*
 * Exposes the shared setting repository over the client context with no added behavior.
 */
using DB.Data;

namespace SoldeLor.Client.DB
{
    public class SettingRepository : SoldeLor.DB.Repository.SettingRepository
    {
        public SettingRepository(IBraberiaContext context)
            : base(context)
        {
        }
    }
}
