/*
 * Groups the server, database name, user and password for an Edgecam database.
 */
namespace WT2EC
{
    struct EdgecamDatabase
    {
        public string Server;
        public string Name;
        public string User;
        public string Password;
    }
}
