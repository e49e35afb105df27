namespace PrinoVex.Models;

/// <summary>Per range type: how many lanes may be reserved, and whether the range is out of order.</summary>
public class GunCageReservation
{
    public int HandGunRangeMaxReservation { get; set; }
    public bool HandGunRangeOutOfOrder { get; set; }
    public int RifleRangeMaxReservation { get; set; }
    public bool RifleRangeOutOfOrder { get; set; }
    public int RifleAndHandGunMaxReservation { get; set; }
    public bool RifleAndHandGunOutOfOrder { get; set; }
}

/// <summary>One lane offered in the range number choice.</summary>
public class RangeInfo
{
    public int RangeNumber { get; set; }
    public string Description { get; set; } = string.Empty;
    public bool Available { get; set; }
    public bool OutOfOrder { get; set; }
    public int MaxReservation { get; set; }
    public bool Hand { get; set; }
    public bool Rifle { get; set; }
}
