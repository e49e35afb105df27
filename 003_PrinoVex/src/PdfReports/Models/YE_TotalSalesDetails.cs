using System;

namespace PrinoVex.PdfReports.Models
{
    /// <summary>
    /// Holds a sales line name with its total price; defaults are an empty name and zero price.
    /// </summary>
    public class YE_TotalSales
    {
        string joinName = "";
        public string LineItemName
        { get => joinName; set => joinName = value; }

        double attachmentPrice = 0.00;
        public double TotalPriceSum
        { get => attachmentPrice; set => attachmentPrice = value; }
    }

    /// <summary>
    /// One sales line with a date, name, price per item, total price and a count; Count is
    /// unsigned, so it cannot go negative.
    /// </summary>
    public class YE_TotalSalesDetails
    {
        DateTime inviteDate;
        public DateTime InviteDate
        { get => inviteDate; set => inviteDate = value; }

        string joinName = "";
        public string LineItemName
        { get => joinName; set => joinName = value; }

        double price = 0.00;
        public double Price
        { get => price; set => price = value; }

        double partnerPrice = 0.00;
        public double TotalPrice
        { get => partnerPrice; set => partnerPrice = value; }

        uint count = 0;
        public uint Count
        { get => count; set => count = value; }

        // The names the year-end report reads these values under.
        public DateTime LastChangeDate => InviteDate;
        public double PricePerItem => Price;
        public uint Quantity => Count;
    }
}
