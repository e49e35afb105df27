using PrinoVex.Helper;

namespace PrinoVex.Database.Models;

/// <summary>
/// Generic work queue entry: a queue name and its payload.
/// </summary>
public class Queue : BaseModelOld
{
    private string _queueName;
    private string _payload;
}
