/*
 * Maps one ordered description line of a promotion to the table PromotionsDetails. PromotionId
 * links it to its Promotion.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CatalogosMovil.Models
{
    [Table("PromotionsDetails")]
    public class PromotionDetail
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        [ForeignKey(typeof(Promotion))]
        public int PromotionId { get; set; }
    }
}
