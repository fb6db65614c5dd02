/*
 * Maps a catalog to the SQLite table Catalogs. Its pages are linked through Page.CatalogId and are
 * read and saved with it by SQLiteNetExtensions.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CatalogosMovil.Models
{
    [Table("Catalogs")]
    public class Catalog
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int NumberPages { get; set; }
        public int Order { get; set; }
        public int Version { get; set; }
        public string CaratulaUrl { get; set; }
        public string LocalUrl { get; set; }
        public string ShareLink { get; set; }
        public bool Descargado { get; set; }
        public bool Actualizable { get; set; }
        public string PagesLayouts { get; set; }

        /// <summary>
        /// CascadeOperation.All makes the extension's recursive reads, inserts and deletes of a
        /// catalog also cover its pages.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Page> Pages { get; set; }
    }
}
