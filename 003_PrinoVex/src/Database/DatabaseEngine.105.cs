using PrinoVex.Controls;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	/// <summary>
	/// Decides whether an incoming SYTAREX type should replace the local copy. A row not found locally
	/// is reported as new; fromNetMQ does not affect the result.
	/// </summary>
	public async Task<IsNewerRecordResponse> IsNewerLocalSytarexTypeAsync(SytarexTypes sytarexType, bool fromNetMQ)
	{
		var localRecord = await GetSytarexTypesByRowGuid(sytarexType.RowGuid);
		// An empty RowGuid on the lookup result marks "not found", so the incoming record is
		// accepted as new.
		if (localRecord.RowGuid == Guid.Empty)
			return new() { RecordExists = false, IsNewerRecord = true };
		// Strictly later wins: equal LastChangeDate values give false, so a record replayed with
		// the same timestamp is not applied again.
		var res = localRecord.LastChangeDate < sytarexType.LastChangeDate;
		return new() { RecordExists = true, IsNewerRecord = res };

	}

	/// <summary>
	/// Same rule as for SYTAREX types, applied to calibres.
	/// </summary>
	public async Task<IsNewerRecordResponse> IsNewerLocalCaliberAsync(Caliber caliber, bool fromNetMQ)
	{
		var localRecord = await GetCaliberByRowGuid(caliber.RowGuid);
		if (localRecord.RowGuid == Guid.Empty)
			return new() { RecordExists = false, IsNewerRecord = true };
		var res = localRecord.LastChangeDate < caliber.LastChangeDate;
		return new() { RecordExists = true, IsNewerRecord = res };

	}

	public async Task<IsNewerRecordResponse> IsNewerLocalSytarexResultAsync(SytarexResults sytarexResult, bool fromNetMQ)
	{
		var localRecord = await GetSytarexResultsByRowGuid(sytarexResult.RowGuid);
		if (localRecord.RowGuid == Guid.Empty)
			return new() { RecordExists = false, IsNewerRecord = true };
		var res = localRecord.LastChangeDate < sytarexResult.LastChangeDate;
		return new() { RecordExists = true, IsNewerRecord = res };

	}

	public async Task<IsNewerRecordResponse> IsNewerLocalTargetAsync(Target target, bool fromNetMQ)
	{
		var localRecord = await GetTargetByGuid(target.RowGuid);
		if (localRecord.RowGuid == Guid.Empty)
			return new() { RecordExists = false, IsNewerRecord = true };
		var res = localRecord.LastChangeDate < target.LastChangeDate;
		return new() { RecordExists = true, IsNewerRecord = res };

	}

}
