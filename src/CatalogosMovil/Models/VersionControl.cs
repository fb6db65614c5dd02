/*
 * Stores a version number and its name. SQLite assigns the auto-incremented Id.
 */
using SQLite;

namespace CatalogosMovil.Models
{
    public class VersionControl
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Version { get; set; }
        public string VersionName { get; set; }
    }
}
