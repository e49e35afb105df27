/*
 * Row whose ID, read after insertion, becomes a transaction ID; declares no members itself.
 */
using SQLite;

namespace PrinoVex.Database.Models;

public class TransactionIdData : DatabaseModelBase
{
    
}
