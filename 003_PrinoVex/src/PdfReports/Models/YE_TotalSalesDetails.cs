using System;

namespace PrinoVex.PdfReports.Models
{
    /// <summary>
    /// Holds a name with its attachment price; defaults are an empty name and zero price.
    /// </summary>
    public class YE_TotalSales
    {
        string joinName = "";
        public string JoinName
        { get => joinName; set => joinName = value; }

        double attachmentPrice = 0.00;
        public double AttachmentPrice
        { get => attachmentPrice; set => attachmentPrice = value; }
    }

    /// <summary>
    /// One sales line with an invite date, name, regular and partner price and a count; Count is
    /// unsigned, so it cannot go negative.
    /// </summary>
    public class YE_TotalSalesDetails
    {
        DateTime inviteDate;
        public DateTime InviteDate
        { get => inviteDate; set => inviteDate = value; }

        string joinName = "";
        public string JoinName
        { get => joinName; set => joinName = value; }

        double price = 0.00;
        public double Price
        { get => price; set => price = value; }

        double partnerPrice = 0.00;
        public double PartnerPrice
        { get => partnerPrice; set => partnerPrice = value; }

        uint count = 0;
        public uint Count
        { get => count; set => count = value; }
    }
}
