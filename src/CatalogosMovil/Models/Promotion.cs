/*
 * Maps a promotion to the table Promotions. PromotioncategoryId links it to its PromotionCategory.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CatalogosMovil.Models
{
    [Table("Promotions")]
    public class Promotion
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public int Order { get; set; }
        public bool Public { get; set; }
        public string LocalUrl { get; set; }
        [ForeignKey(typeof(PromotionCategory))]
        public int PromotioncategoryId { get; set; }

        /// <summary>
        /// Cascading, so the extension's recursive reads, inserts and deletes of a promotion also
        /// cover its details.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<PromotionDetail> PromotionDetails { get; set; }
    }
}
