/*
 * Maps a sanction entry; the StacDb sanction query joins sank.S_OSN to Kod, filters on Type,
 * checks DateEndExp against DSsank and DEsank, and returns Id.
 */
using System;
using DbFramework;
using System.ComponentModel.DataAnnotations;

namespace ActsExpertise
{
    public class Sanction
    {
        [Key]
        public int Id { get; set; }
        public int Kod { get; set; }
        public string Code { get; set; }
        public decimal FineMultiplier { get; set; }
        public decimal nfpMultiplier { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public DateTime DSsank { get; set; }
        public DateTime DEsank { get; set; }

        /// <summary>
        /// Code and Description are joined with one space; a null part concatenates as empty text.
        /// </summary>
        public string CodeAndText { get { return Code + ' ' + Description; } }
    }
}
