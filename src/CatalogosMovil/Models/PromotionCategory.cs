/*
 * Maps a promotion category, with its web and mobile banner URLs, to the table
 * PromotionsCategories. Its Promotions are linked by Promotion.PromotioncategoryId and cascade
 * with it.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CatalogosMovil.Models
{
    [Table("PromotionsCategories")]
    public class PromotionCategory
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public string UrlBanner { get; set; }
        public string UrlBannerMobile { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Promotion> Promotions { get; set; }
    }
}
