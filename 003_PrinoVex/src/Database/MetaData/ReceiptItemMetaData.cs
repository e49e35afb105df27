using System;
using PrinoVex.Database.Models;

namespace PrinoVex.Database.MetaData;

// Receipt line item metadata
public class ReceiptItemMetaData
{
	//Internal private fields
	private Guid _receiptId;
}
