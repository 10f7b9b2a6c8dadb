/*
 * Builds SQLite connection info for a workspace's database file, which sits in the directory given
 * to Init and is named after the workspace, so Init must run before Create; for example
 * Init("/data") and then Create("ws") gives "/data/ws.db".
 */
using DB.Data.Connection;
using IO.filesystem;

namespace SoldeLor.Client.DB
{
    public class DBInfoFactory
    {
        static string ArchiveDir;

        public static void Init(string pArchiveDir)
        {
            ArchiveDir = pArchiveDir;
        }

        public static ISqlLiteInfo Create(string pWorkspaceName)
        {
            return new SqliteInfo($"{ArchiveDir}{System.IO.Path.DirectorySeparatorChar}{pWorkspaceName}.db");
        }
    }
}
