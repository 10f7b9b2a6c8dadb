using Microsoft.EntityFrameworkCore;

namespace ShellExtension.Data
{
    public static class DbSetExtensions
    {
        /// <summary>
        /// A new, not yet added entity for the set, as the writer's shared-context branch asks for.
        /// </summary>
        public static T Create<T>(this DbSet<T> pSet) where T : class, new()
        {
            return new T();
        }
    }
}
