/*
 * Reads e-mail address lists for the partial database engine. Three methods pass a fixed type key
 * to GetEmailByType; the rest query ShooterDataModel through the shared _database connection, sort
 * by E_Mail and copy each address into a new list.
 */
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.ViewModels;
using SQLite;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Text.Json;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<List<string>> GetEmailListModelGastlidAsync()
        {
            // The key string alone picks the list, and GetEmailByType interprets it.
            return await GetEmailByType("gastlid");
        }

        public async Task<List<string>> GetSelectedEmailsAsync()
        {
            var emails = new List<string>();
            // Only the WeaponsManager flag filters these rows, so deleted rows are not excluded,
            // unlike in GetAllShootersEmail.
            var _resultList = await _database.Table<ShooterDataModel>().OrderBy(i => i.E_Mail).Where(i => i.WeaponsManager).ToListAsync();
            foreach (var i in _resultList)
            {
                emails.Add(i.E_Mail);
            }
            return emails;
        }

        public async Task<List<string>> GetEmailListModelHoofdlidAsync()
        {
            return await GetEmailByType("hoofdlid");
        }

        public async Task<List<string>> GetEmailListModelInschrijvenAsync()
        {
            return await GetEmailByType("inschrijf");
        }

        public async Task<List<string>> GetAllShootersEmail()
        {
            // Soft-deleted shooters are skipped. Duplicate or empty addresses are kept as stored,
            // in E_Mail order.
            List<ShooterDataModel> tempList = await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted)
                .OrderBy(i => i.E_Mail).ToListAsync();

            List<string> tempListEmail = new();

            foreach (var shooter in tempList)
            {
                tempListEmail.Add(shooter.E_Mail);
            }

            return tempListEmail;
        }

        public async Task<List<string>> GetCanteenManagerEmail()
        {
            List<ShooterDataModel> tempList = new();
            List<string> tempListEmail = new();

            // Only the CanteenManager flag filters here. With no match the method returns an empty
            // list, not null.
            tempList = await _database.Table<ShooterDataModel>().OrderBy(i => i.E_Mail)
                .Where(i => i.CanteenManager).ToListAsync();

            foreach (var shooter in tempList)
            {
                tempListEmail.Add(shooter.E_Mail);
            }

            return tempListEmail;
        }
    }
}
