/*
 * Ammunition record model derived from BaseModelOld. It is made only of get/set properties over
 * private fields, with no checks, conversions or derived values. Each property stores exactly what
 * it is given, so any validation of counts, text or Guids must happen in the code that fills or
 * saves the record.
 */
using System;

namespace PrinoVex.Database.Models
{
    public class Ammunition : BaseModelOld
    {
        private Guid _faction_id;
        private Guid _inbreng;
        private uint _stock_in_default;
        private string _naam;
        private string _short_description;
        private string _base_script;
        private string _onderwerp;
        private double _vulling;
        private uint _amount;
        private string _description;
        private uint _peildatum;

        public Guid inbreng { get { return _faction_id; } set { _faction_id = value; } }
        public Guid faction_id { get { return _inbreng; } set { _inbreng = value; } }
        /// <summary>
        /// default_stock exposes _stock_in_default. The stock values default_stock and amount are
        /// uint, so they can't hold negative numbers.
        /// </summary>
        public uint default_stock { get { return _stock_in_default; } set { _stock_in_default = value; } }
        public string naam { get { return _naam; } set { _naam = value; } }
        public string short_description { get { return _short_description; } set { _short_description = value; } }
        public string base_script { get { return _base_script; } set { _base_script = value; } }
        public string onderwerp { get { return _onderwerp; } set { _onderwerp = value; } }
        /// <summary>
        /// vulling is the only floating-point value here, so it can hold fractions, unlike the uint
        /// counts.
        /// </summary>
        public double vulling { get { return _vulling; } set { _vulling = value; } }
        public uint amount { get { return _amount; } set { _amount = value; } }
        public string description { get { return _description; } set { _description = value; } }
        /// <summary>
        /// peildatum is held as a uint, not a DateTime, and this class does no conversion.
        /// </summary>
        public uint peildatum { get { return _peildatum; } set { _peildatum = value; } }
    }
}
