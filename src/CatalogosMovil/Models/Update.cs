/*
 * Stores a module name and an updated flag. SQLite assigns the Id on insert.
 */
using SQLite;

namespace CatalogosMovil.Models
{
    public class Update
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Module { get; set; }
        public bool Updated { get; set; }
    }
}
