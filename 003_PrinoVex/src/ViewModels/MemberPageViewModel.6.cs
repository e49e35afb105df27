using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.ViewModels;

public partial class MemberPageViewModel : ObservableObject
{
    /* SECTION - ASYNC METHODS*/
    private async Task getMemberCategories()
    {
        try
        {
            MemberData.PropertyChanged += MemberData_PropertyChanged;

            SearchTypes_S_Lid.Clear();

            // Eerst alle lid soorten uitlezen
            List<MemberCategories> memberCategories_list = await App.Engine.Database.GetMemberCategories();

            foreach (var lidSoort in memberCategories_list)
            {
                // Voor iedere lid soort een Searchtype object aanmaken
                SearchTypes_S_Lid.Add(new SearchType { Name = lidSoort.Name, ID = lidSoort.ID });
            }

            SearchTypes_Member_Category.Clear();
            // Each ID is written to MemberData.Type as a string by
            // OnSelectedMemberCategoryChanged. Changing an ID therefore changes what is stored for
            // existing members. ID 0 means no category was chosen. The numbers are deliberately
            // not consecutive, for example 5 is followed by 11.
            SearchTypes_Member_Category.Add(new SearchType { Name = "0 - Niet geselecteerd", ID = 0 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "1 - Burgerambtenaar werkzaam Koninklijke Marine", ID = 1 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "2 - Beroepsmilitair bij de Koninklijke Marine", ID = 2 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "4 - Burgerambtenaar werkzaam bij defensie; (geen Koninklijke Marine)", ID = 4 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "5 - Beroepsmilitair (geen Koninklijke Marine)", ID = 5 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "11 - Gepensioneerd", ID = 11 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "12 - Op wachtgeld gesteld (burgers)", ID = 12 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "13 - Met FLO (functioneel leeftijdsontslag - Militairen)", ID = 13 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "14 - Met VUT (Vrijwillig uitgetreden - burgers)", ID = 14 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "15 - Als militair of burgerambtenaar de dienst verlaten en door het bestuur als lid voorgedragen", ID = 15 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "16 - Voorgedragen door het bestuur van SV \"Voorbeeld\" Havenstad; (Geen binding defensie)", ID = 16 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "21 - echtgenote van onder 01 t/m 16 genoemden", ID = 21 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "22 - Gezinslid van de onder 01 t/m 16 genoemden", ID = 22 });
            SearchTypes_Member_Category.Add(new SearchType { Name = "31 - Leden van een andere bij de KNSA aangesloten vereniging die op uitnodigig van het bestuur gebruik kunnen maken van de faciliteiten van de schietvereniging", ID = 31 });

            SearchTypes_Gender.Clear();
            // Gender is keyed by position: 0 is M and 1 is V.
            SearchTypes_Gender.Add(new SearchType { Name = "M", ID = 0 });
            SearchTypes_Gender.Add(new SearchType { Name = "V", ID = 1 });

            // The count is read here, but nothing in this method uses it.
            int AllMembersCount = await App.Engine.Database.GetMemberCount();

            DataLoading(true);
            var shooterDataModel = await App.Engine.Database.LoadFirstMember(ShowDeletedItems);
            await MemberDataUpdate(shooterDataModel);
            await RefreshAvailableMembers();
        }
        catch (Exception ex)
        {
            // Only the message of the caught exception is carried over into the
            // ApplicationException.
            _errorMessage = "Error in constructor of Memberpage::LoadData()\r\n";
            _errorMessage = _errorMessage + ex.Message;
            throw new ApplicationException(_errorMessage);
        }
    }


    private async Task RefreshAvailableMembers()
    {
        IsVisibleSave = MemberData.ID == 0;
        ComboMemberIDVisible = true;
        EntryMemberIDVisible = false;
        // This takes the second entry of AvailableMemberIds. It throws ArgumentOutOfRangeException
        // if there are fewer than two entries.
        MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;
    }

    private async Task MemberDataUpdate(ShooterDataModel shooterDataModel)
    {
        // Resetting to null makes the checkbox value of the member being loaded count as a load
        // rather than a user change, so it raises no administrator prompt.
        CheckboxSystemAdministrator_PreviousState = null;
        DataLoading(true);

        await MemberData.Update(shooterDataModel);

        // Save is shown only for a record with ID 0, which is a member not yet stored.
        IsVisibleSave = MemberData.ID == 0;

        // In geval van het aanpassen van het lidnummer is er een nieuwe entry aangemaakt en moet daar met het nieuwe ID verder gewerkt worden.
        if (shooterDataModel.ID == 0)
        {
            ComboMemberIDVisible = false;
            EntryMemberIDVisible = true;
        }


        DataLoading(false);
        DataChanged = false;
        
        // PreviousMemberID is recorded only for a non-negative Lid_NR. LidNummerDispayMsgBox2
        // restores it when the user declines the new number.
        if (0 <= shooterDataModel.Lid_NR)
        {
            PreviousMemberID = shooterDataModel.ID;
        }
    }

    private async Task getDetail()
    {
        // Get first member 
        DataLoading(true);
        var shooterDataModel = await App.Engine.Database.LoadFirstMember(ShowDeletedItems);

        // In geval van geen lid
        if (shooterDataModel is null)
        {
            // With no members at all, a blank model with ID 0 is loaded and set up as a new
            // member.
            MemberData.LoadLidGegevens(new ShooterDataModel());
            MemberData.ID = 0;
            NewLidData();
        }
        else
        {
            MemberData.LoadLidGegevens(shooterDataModel); 

            IsVisibleSave = MemberData.ID == 0;
            DataLoading(false);
        }
        
        DataChanged = false;
    }
    
    /* SECTION - PARTIAL VOIDS*/
    // Deze code wordt geactiveerd als er een verandering in de property is geweest
    partial void OnSelectedMemberCategoryChanged(SearchType value)
    {
        if (value is not null)
        {
            // A null selection leaves the stored Type as it was.
            MemberData.Type = value.ID.ToString();
        }

    }

    partial void OnCheckboxSystemAdministratorChanged(bool? previousState)
    {
        // The prompt appears only when the checkbox goes from false to true. A null previous
        // state, as set while a member loads, skips it, so loading a member who is already an
        // administrator does not ask. The dialog is started without awaiting it, so this handler
        // returns before the user answers.
        if (CheckboxSystemAdministrator == true && CheckboxSystemAdministrator_PreviousState == false)
        {
            AdministratorDispayMsgBox();
        }
        else
        {
            CheckboxSystemAdministrator_PreviousState = CheckboxSystemAdministrator;
            MemberData.Displayname = CheckboxSystemAdministrator == true ? "administrator" : "";
        }
    }

    private async Task AdministratorDispayMsgBox()
    {
        bool answer = await Shell.Current.DisplayAlert("Administrator rol", "Wilt u lid " + MemberData.Lid_nr + " - " + MemberData.Lastname + " administrator maken nadat u is opgeslagen?", "Ja", "Nee");
        // Reset the value to the state before the changes were made.
        if (answer == false)
        {
            // The previous state is set before the checkbox is cleared. Clearing the checkbox
            // re-enters the change handler, which then takes the else branch and also empties
            // Displayname.
            CheckboxSystemAdministrator_PreviousState = false;
            CheckboxSystemAdministrator = false;

        }
    }

    private async Task LidNummerDispayMsgBox()
    {
        bool answer = await Shell.Current.DisplayAlert("Nieuw lid", "Wilt u lid " + AvailableMemberIds.ElementAt(1) + " gaan gebruiken?", "Ja", "Nee");
        if (answer == false)
        {
            NewLidData();
        }
        else
        {
            ComboMemberIDVisible = true;
            EntryMemberIDVisible = false;
            MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;
        }

    }

    private async Task LidNummerDispayMsgBox2()
    {
        bool answer = await Shell.Current.DisplayAlert("Nieuw lid", "Wilt u lid " + AvailableMemberIds.ElementAt(1) + " gaan gebruiken?", "Ja", "Nee");
        // Reset the value to the state before the changes were made.
        if (answer == false)
        {
            // Declining goes back to the member that was loaded before, not to a blank record.
            MemberData.ID = PreviousMemberID;
        }
        else
        {
            ComboMemberIDVisible = true;
            EntryMemberIDVisible = false;
            MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;
        }

    }

    void NewLidData()
    {
        // Every new member gets a fresh RowGuid, so a discarded attempt never shares its Guid with
        // the next one.
        MemberData.RowGuid = Guid.NewGuid();
        ComboMemberIDVisible = true;
        EntryMemberIDVisible = false;
        // As elsewhere, the second available member number is used. Fewer than two entries throws.
        MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;

    }
}
