using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>One setting: KEY/VALUE of a TYPE (ENU, Objekat, Stampaci, ...) for an ENU (0 = every ENU).</summary>
    [Table("settings")]
    public class Setting
    {
        public int ID { get; set; }
        public string KEY { get; set; }
        public string VALUE { get; set; }
        public string TYPE { get; set; }
        public int? ENU { get; set; }
    }
}
