/*
 * Maps a catalog page to the table Pages. Its CatalogId foreign key places it in the owning
 * Catalog's Pages list.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CatalogosMovil.Models
{
    [Table("Pages")]
    public class Page
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int Order { get; set; }
        public string PageUrl { get; set; }
        public string LocalUrl { get; set; }
        [ForeignKey(typeof(Catalog))]
        public int CatalogId { get; set; }
        public int LayoutId { get; set; }
    }
}
