using PrinoVex.Database.Models;
using Microsoft.Maui.Storage;
using SQLite;
using System.Security.Cryptography;

#if ANDROID
using Android.Content.Res;
#endif

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{

    static List<int> validBaanNrs = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };

    #region Ledenlijst opslaan en laden

    public async Task SaveMemberList()
    {
        await _database.UpdateAllAsync(MemberList.FindAll(p => p.StatusChange == true));
        foreach (var item in MemberList.FindAll(p => p.StatusChange == true))
        {
            AuditTrailWrongOrderNumber.Add(item.ID, $"SaveMemberList_patched for '{item.Naam}' - '{item.ID}'- '{item.Lid_NR}'");
            item.StatusChange = false;
        }
    }

    public async Task<ShooterDataModel> SaveMember(ShooterDataModel shooter, bool StatusChange = true)
    {
        AuditTrailWrongOrderNumber.Set(shooter.ID, $"SaveMember_initialized for '{shooter.Naam}' - '{shooter.ID}'- '{shooter.Lid_NR}'");

        shooter.StatusChange = StatusChange;
        var ID = shooter.ID;
        int index = -1;
        bool itemfound = false;

        if (ID > 0)
        {
            index = LedenListIndexByID.GetValueOrDefault(ID,-1);
            itemfound = index != -1;
            foreach (var member in MemberList)
            {
                if (member == shooter)
                {
                    _ = await _database.UpdateAsync(shooter);
                    AuditTrailWrongOrderNumber.Add(shooter.ID, $"SaveMember_update1 for '{shooter.Naam}' - '{shooter.ID}'- '{shooter.Lid_NR}'");
                    if (member.StatusChange) MemberList[index].StatusChange = false;
                    return shooter;
                }
            }
            if (!itemfound)
            {
                _ = await _database.UpdateAsync(shooter);
                AuditTrailWrongOrderNumber.Set(shooter.ID, $"SaveMember_update2 for '{shooter.Naam}' - '{shooter.ID}'- '{shooter.Lid_NR}'");
                if (shooter.StatusChange) shooter.StatusChange = false;
                return shooter;
            }

            AuditTrailWrongOrderNumber.Set(shooter.ID, $"SaveMemberList_update for '{shooter.Naam}' - '{shooter.ID}'- '{shooter.Lid_NR}'");
            if (MemberList[index].StatusChange) MemberList[index].StatusChange = false;
            MemberList[index] = shooter;
            return shooter;
        }
        else
        {
            ID = CurrentID;
            shooter.ID = ID;

            await _database.InsertAsync(shooter);
            AuditTrailWrongOrderNumber.Add(shooter.ID, $"AddMember_insert for '{shooter.Naam}' - '{shooter.ID}'- '{shooter.Lid_NR}'");

            MemberList.Add(shooter);
            if(LedenListIndexByID.ContainsKey(ID))
                LedenListIndexByID[ID] = MemberList.Count - 1;
            else lock(LedenListIndexByID)
            {
                    LedenListIndexByID.TryAdd(ID, MemberList.Count - 1);
            }

            if (MemberList[^1].StatusChange) MemberList[^1].StatusChange = false;

            return MemberList[^1];
        }
    }

    public async Task LoadMemberList()
    {
        MemberList = await _database.Table<ShooterDataModel>().ToListAsync();

        LedenListIndexByID = new Dictionary<int, int>();

        MemberList.Sort((m1, m2) => m1.ID.CompareTo(m2.ID));

        for (int i = 0; i < MemberList.Count; i++)
        {
            LedenListIndexByID[MemberList[i].ID] = i;
        }
      
        List<string> SytarexIdList = await _database.QueryScalarsAsync<string>("SELECT Id from SYTAREXResults;");

        SytarexIdList.ForEach(id =>
        {
            ShooterDataModel? member = MemberList.FirstOrDefault(s => s.ID.ToString() == id);
            member?.PropertyChanged += CheckForMemberChanges;
        });

    }

    public async Task ExportMemberList(string file, DateTime expirydate)
    {
        ExportXlsSytarex export = new(this, file);
        await export.ExportList(expirydate);
    }

    async public Task ExportSytarexResults()
    {
        List<SytarexResults> list = await _database.Table<SytarexResults>().ToListAsync();

        List<Guid> IdList = [.. list.Select(r => r.ID).Distinct()];
        foreach (var item in IdList)
        {
            List<Guid> TypeList = [.. list.Where(r => r.ID == item).Select(r => r.Unit).Distinct()];
            foreach (var type in TypeList)
            {
                List<SytarexResults> workingList = [.. list.Where(r => r.ID == item && r.Unit == type)];
                if (workingList.Count < 1) continue;
                workingList = [.. workingList.OrderByDescending(x => x.DateTime)];

                bool newest = true;
                foreach (SytarexResults result in workingList)
                {
                    if (newest)
                    {
                        newest = false;
                        continue;
                    }
                    await _database.DeleteAsync(result);
                }
            }
        }
    }
    #endregion
}
