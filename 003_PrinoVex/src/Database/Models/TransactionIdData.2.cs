/*
 * An empty entity that adds nothing to what BaseModelOld supplies.
 */
using SQLite;

namespace PrinoVex.Database.Models;

public class TransactionIdData : BaseModelOld
{
}
