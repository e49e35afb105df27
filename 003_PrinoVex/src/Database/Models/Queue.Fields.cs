
/*
 * Private fields holding a queue's name and its payload text.
 */
namespace PrinoVex.Database.Models;

public partial class Queue
{
    private string _queueName;
    private string _payload;
}
