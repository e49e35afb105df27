/*
 * Seeds a system administrator, queues encrypted mail and updates queue rows. Seeding inserts a
 * shooter record, saves user settings that carry the given password as PIN code, then creates the
 * kiosk manager. Mail is serialized to JSON, encrypted and wrapped in a generic Queue entry passed
 * to AddToQueue, while direct database calls share the _database connection.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;
using System.Net.Mail;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        private async Task SystemAdministratorPassword(string sysAdminPassword)
        {
            var shooter = new ShooterDataModel
            {
                Naam = "Administrator",
                Voornamen = "System",
                E_Mail = "administrator@domain.extension",
                Roepnaam = "System",
                Lid_NR = 987123,
                KNSA_NR = 987123,
                SystemAdministrator = true,
                RowGuid = Guid.NewGuid()
            };

            // The shooter and its user settings share member number 987123.
            var insertStatus = await _database.InsertAsync(shooter);

            var adminUser = new UserSettings
            {
                UserName = "Administrator",
                UserRoleID = 987123,
                Lid_NR = 987123,
                PinCode = sysAdminPassword,
            };
            // Validity runs 99 years from the local time of seeding.
            adminUser.ValidUntil = DateTime.Now.AddYears(99);
            adminUser.Active = true;
            adminUser.RowGuid = Guid.NewGuid();
            await SaveUserSettings(adminUser, true);
            await CreateKioskManager();
        }

        public async Task<bool> AddToMailboxQueue(MailboxQueue mailboxQueue)
        {
            var encryptedMail = DbSecurity.Encrypt("<queue-encryption-key>", JsonConvert.SerializeObject(mailboxQueue));
            var queueObject = new Queue()
            {
                Type = nameof(MailboxQueue),
                Data = JsonConvert.SerializeObject(encryptedMail)
            };
            return await AddToQueue(queueObject);
        }


        public async Task<bool> UpdateAsync(Queue queue)
        {
            try
            {
                var result = await _database.UpdateAsync(queue);
                // Only exactly one changed row counts as success, so zero rows gives false.
                if (result == 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _Log.LogError(ex, "");
                return false;
            }
            return false;
        }
    }
}
