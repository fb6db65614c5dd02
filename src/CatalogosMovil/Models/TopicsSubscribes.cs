/*
 * Maps the table TopicsSubscribes, where the topic name itself is the primary key.
 */
using SQLite;

namespace CatalogosMovil.Models
{
    [Table("TopicsSubscribes")]
    public class TopicsSubscribes
    {
        [PrimaryKey]
        public string Topic { get; set; }
    }
}
