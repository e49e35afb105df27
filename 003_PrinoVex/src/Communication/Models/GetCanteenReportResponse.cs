/*
 * Holds a canteen report reply: Success, HasReport and IsProcessed flags, the report text and a
 * message.
 */
namespace PrinoVex.Communication.Models;

public class GetCanteenReportResponse
{
    public bool Success { get; set; }

    public bool HasReport { get; set; }

    public string Report { get; set; }

    public string Message { get; set; }

    public bool IsProcessed { get; set; }
}
