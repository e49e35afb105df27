using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
	/// <summary>
	/// Bewaart de huidige databaseversie in het Hotfix veld
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_15()
	{
		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 15;
		// DateTime.Now records local time, not UTC.
		version.UpgradeDate = DateTime.Now;

		// Each step inserts a new DatabaseVersion row instead of updating one, so every upgrade
		// leaves its own record with its number and date.
		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Maak nummer van bestelling aan indien het nog niet bestaat.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_14()
	{
		// De upgrade is het aanmaken van nieuwe tabellen.
		await CreateMissingTables();

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 14;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt aan de tabel Producten de kolommen 'ISOVerpakt, VerpaktOp, VerpaktPerPers' etc. toe.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_13()
	{
		// Each column sits in its own try block. If one column already exists, its ALTER fails and
		// is ignored, and the other columns are still added. This lets the step run again on a
		// database that is partly upgraded.
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(Producten));
			try
			{
				// SQLite has no boolean type. The default(false) becomes 0 in existing rows.
				database.Execute("alter table 'Producten' add 'ISOVerpakt' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'Producten' add 'VerpaktOp' DateTime null");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'Producten' add 'VerpaktPerPers' Boolean null");
			}
			catch (Exception ex)
			{
			}
			try
			{
				// A Decimal column gets numeric affinity in SQLite. Existing products start at 0
				// transport cost.
				database.Execute("alter table 'Producten' add 'TransportkostenPrijs' Decimal default(0)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'Producten' add 'WeergaveStrekkendeMeter' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
		});

		// The version is written only after the transaction has finished. If the lambda throws,
		// RunInTransactionAsync rolls back, and this step is not recorded.
		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 13;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}


	/// <summary>
	/// Voegt een kolom toe die bewaart hoeveel keer het product geprint
	/// is met de zwelstip.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_12()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(ZwelstempelMal));
			try
			{
				// Existing templates start with a print count of 0.0.
				database.Execute("alter table 'ZwelstempelMal' add 'AfgedrukteStempels' Double default(0.0)");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 12;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Bewaart de databaseversie in het Hotfix veld
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_11()
	{
		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 11;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Bewaart de databaseversie in het Hotfix veld
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_10()
	{
		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 10;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Bewaart de huidige databaseversie in het Hotfix veld
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_9()
	{
		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 9;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt een boolean toe om aan te duiden dat een printmal geblokkeerd is voor print via
	/// de Phomemo zwelstippen printer
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_8()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(ZwelstempelMal));
			try
			{
				// Existing templates start unblocked, so nothing is refused for printing after the
				// upgrade.
				database.Execute("alter table 'ZwelstempelMal' add 'GeblokkeerdVoorPrint' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 8;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt kolom 'DatumInschrijving' toe in tabel Leden.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_7()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(Leden));
			try
			{
				// Existing members get no registration date. The column stays null until it is
				// filled in.
				database.Execute("alter table 'Leden' add 'DatumInschrijving' DateTime default(null)");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 7;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt nieuwe eigenschap Logo toe in tabel Bestelkleur en wijzigt de tabel Drukkerij door de kolom Logo_lokaal_kopie
	/// te vervangen door een kolom Logo met binaire data
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_6()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(Drukkerij));
			try
			{
				// The drop and the add have separate try blocks. If the drop fails, the Logo column
				// is still added to Drukkerij. Any data in Logo_lokaal_kopie is lost once the
				// drop succeeds.
				database.Execute("alter table 'Drukkerij' drop column 'Logo_lokaal_kopie'");
			}
			catch (SQLiteException)
			{
			}
			try
			{
				database.Execute("alter table 'Drukkerij' add 'Logo' blob");
			}
			catch (SQLiteException)
			{
			}

			// Bestelkleur has its own try block, so it still gets its Logo column even when the
			// Drukkerij change failed.
			TableMapping y = database.GetMapping(typeof(Bestelkleur));
			try
			{
				// Only SQLiteException is caught here. Any other exception aborts the transaction
				// and rolls back both tables.
				database.Execute("alter table 'Bestelkleur' add 'Logo' blob");
			}
			catch (SQLiteException)
			{
			}

		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 6;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Maakt ontbrekende tabellen aan en regenereert de tabel ZwelstempelMal uit de seed.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_5()
	{
		// verwijder tabel printmal en haal alle data uit de seed

		await CreateMissingTables();

		// The mapping is built only to read the table name that sqlite-net uses for
		// ZwelstempelMal.
		TableMapping map = new(typeof(ZwelstempelMal));
		string command = $"drop table {map.TableName}";
		// The drop runs after CreateMissingTables. A drop table on a missing table would throw and
		// stop this step. Every existing template row is discarded here.
		await _database.ExecuteAsync(command);

		// regenereer aan de hand van de seed;
		await Seed();

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 5;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt nieuwe eigenschap GeplaatsteBestelling toe in tabel TransportKost. Dit
	/// bepaalt of voor deze bestelling transportkosten mogen worden gerekend
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_4()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(TransportKost));
			try
			{
				// Existing transport costs start as not linked to a placed order.
				database.Execute("alter table 'TransportKost' add 'GeplaatsteBestelling' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 4;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Voegt volgende kolommen in BestelLijn toe:
	/// GrootBorduursel, DoGarneersel, GerandVerstek, GerandOvslag, AantalBuitenRand, LengteBuitenRand.
	/// Tevens worden BestelLijn en de oude BorduurIndex gewist om regeneratie mogelijk te maken met nieuwe tabelstructuur
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_3()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(BestelLijn));
			try
			{
				database.Execute("alter table 'BestelLijn' add 'GrootBorduursel' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'BestelLijn' add 'DoGarneersel' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'BestelLijn' add 'GerandVerstek' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'BestelLijn' add 'GerandOvslag' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				database.Execute("alter table 'BestelLijn' add 'AantalBuitenRand' Integer default(0)");
			}
			catch (Exception ex)
			{
			}
			try
			{
				// FLOAT gets real affinity, and existing lines start at 0.0.
				database.Execute("alter table 'BestelLijn' add 'LengteBuitenRand' FLOAT default(0.0)");
			}
			catch (Exception ex)
			{
			}

			// These deletes run after the new columns exist and outside any try block. If they
			// fail, the whole transaction rolls back, including the added columns. All order lines
			// and BorduurIndex rows are wiped, so they must be regenerated under the new
			// structure.
			database.Execute("Delete From BestelLijn");
			database.Execute("Delete From BorduurIndex");

			TableMapping u = database.GetMapping(typeof(BorduurIndexCode));
			TableMapping v = database.GetMapping(typeof(PrintIndexCode));
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 3;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Controleert of de kolom Drukkerij.Te_Leveren voorhanden is. zoniet wordt hij aan tabel
	/// Drukkerij toegevoegd
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_2()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(Drukkerij));
			try
			{
				// Existing print shops start with Te_Leveren off.
				database.Execute("alter table 'Drukkerij' add 'Te_Leveren' Boolean default(false)");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 2;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}

	/// <summary>
	/// Controleert of de kolom IsSchor van de printmal voorhanden is zoniet wordt hij aan de database toegevoegd.
	/// </summary>
	/// <returns></returns>
	private async Task<bool> UpgradeFrom0_0_0_1()
	{
		await _database.RunInTransactionAsync((database) =>
		{
			TableMapping x = database.GetMapping(typeof(ZwelstempelMal));
			try
			{
				// The update shares the try block with the ALTER. It only runs when the column was
				// newly added, so rerunning the step does not reset existing IsSchor values.
				database.Execute("alter table 'ZwelstempelMal' add 'IsSchor' Boolean default(false)");
				// In SQLite, single quotes make 'IsSchor' a string literal. Only an unknown
				// identifier in double quotes falls back to a string, not one in single quotes.
				database.Execute("update 'ZwelstempelMal' set 'IsSchor' = 0");
			}
			catch (Exception ex)
			{
			}
		});

		DatabaseVersion version = await GetCurrentVersion();
		version.HotfixVersion = 1;
		version.UpgradeDate = DateTime.Now;

		await _database.InsertAsync(version);
		return true;
	}
}
