/*
 * Stores a named setting with a text value and an integer status. SQLite assigns the Id.
 */
using SQLite;

namespace CatalogosMovil.Models
{
    public class UserSetting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int Status { get; set; }
    }
}
