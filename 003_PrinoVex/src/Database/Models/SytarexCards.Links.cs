/*
 * Links a card to a caliber type, caliber and user by Guid, with an amount and hourly value.
 */
namespace PrinoVex.Database.Models
{

    public partial class SytarexCards
    {
        public Guid CaliberTypeUid { get; set; } = new();
        public Guid CaliberUid { get; set; } = new();
        public Guid UserUid { get; set; } = new();
        public int Amount { get; set; } = 0;
        public uint ValuePerHour { get; set; } = 0;
    }
}
