/*
 * Partial DatabaseModelBase model pairing an unsigned amount with an ammunition_id Guid.
 */
using System;

namespace PrinoVex.Database.Models
{
    public partial class AmmunitionStock_SOD : DatabaseModelBase
    {
        private uint _amount;

        private Guid _ammunition_id;
        public uint amount { get { return _amount; } set { _amount = value; } }
        public Guid ammunition_id { get { return _ammunition_id; } set { _ammunition_id = value; } }
    }
}
