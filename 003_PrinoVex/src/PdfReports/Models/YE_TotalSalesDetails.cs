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
        public DateTime LastChangeDate
        { get => inviteDate; set => inviteDate = value; }

        string joinName = "";
        public string LineItemName
        { get => joinName; set => joinName = value; }

        double price = 0.00;
        public double PricePerItem
        { get => price; set => price = value; }

        double partnerPrice = 0.00;
        public double TotalPrice
        { get => partnerPrice; set => partnerPrice = value; }

        uint count = 0;
        public uint Quantity
        { get => count; set => count = value; }
    }
}
