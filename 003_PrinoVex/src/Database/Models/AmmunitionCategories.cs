/*
 * Ammunition category model on DatabaseModelBase, holding plain get/set values plus one computed
 * alias of the inherited ID.
 */
using System;

namespace PrinoVex.Database.Models
{
    public class AmmunitionCategories : DatabaseModelBase
    {
        private string _prefix;
        private string _naam;
        private bool _selected;
        private Guid _base_event_id;
        private int _speed_limit;

        public int speed_limit { get { return _speed_limit; } set { _speed_limit = value; } }
        public Guid base_event_id { get { return _base_event_id; } set { _base_event_id = value; } }
        public bool selected { get { return _selected; } set { _selected = value; } }
        public string naam { get { return _naam; } set { _naam = value; } }
        public string prefix { get { return _prefix; } set { _prefix = value; } }
        /// <summary>
        /// Name has its own storage, separate from naam, so setting one leaves the other unchanged.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsForSale { get; set; }
        public int StockLevel { get; set; }
        public Guid CaliberRowGuid { get; set; }
        
        /// <summary>
        /// Ignore keeps SQLite-net from mapping this read-only alias as a column, so it is never
        /// stored and always equals ID.
        /// </summary>
        [SQLite.Ignore]
        public int AmmunitionCategoryID => ID;
    }
}
