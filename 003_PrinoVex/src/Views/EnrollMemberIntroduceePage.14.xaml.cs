/*
 * Runs an identity document scan for the enrollment page and reports success. It first clears the
 * gender and marks the identity as not checked. On platforms other than Windows it reads the
 * document number from the view model's names, normalises surname and gender, then awaits a
 * validity-date lookup. On Windows it takes the view model's validity result and succeeds only
 * when it is valid.
 */
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    // Nieuw identiteit scannen
    private async Task<bool> StartPasportScan()
    {
        _PageViewModel.Gender = "";
        _IdentityDataModel.Validity = IdentityDataModel.eValidity.not_checked;
        if (!OperatingSystem.IsWindows())
        {
            string pasportNum;
            // When the number cannot be read, the identity is marked as an image processing error
            // and the scan returns false.
            if (!GetPasportNumber(_PageViewModel.Surnames, _PageViewModel.Names, out pasportNum))
            {
                _IdentityDataModel.SetValidity(IdentityDataModel.eValidity.image_processing_error, "MRC could not be read.");
                return false;
            }
            string s = _PageViewModel.Surnames;

            // Surname is rebuilt from the space-separated parts of Surnames: 'van Dijk' splits
            // into 'van' and 'Dijk' and is joined back as 'van Dijk'.
            List<string> list = s.Split(' ').ToList();
            _PageViewModel.Surname = list.ElementAt(0);
            int ip = 1;
            while (ip < list.Count)
            {
                IDScanPageViewModel viewModel = _PageViewModel;
                viewModel.Surname = viewModel.Surname + " " + list.ElementAt(ip);
                ip++;
            }
            string gender = _PageViewModel.Gender;
            string val = gender;
            // Only a one-letter code is mapped: M or m becomes 'm', and V, v, F or f becomes 'f'.
            // Any other value, including null or a longer value, leaves the gender empty.
            if (gender != null && val.Length == 1)
            {
                switch (val[0])
                {
                    case 'M':
                        _PageViewModel.Gender = "m";
                        break;
                    case 'm':
                        _PageViewModel.Gender = "m";
                        break;
                    case 'V':
                        _PageViewModel.Gender = "f";
                        break;
                    case 'v':
                        _PageViewModel.Gender = "f";
                        break;
                    case 'F':
                        _PageViewModel.Gender = "f";
                        break;
                    case 'f':
                        _PageViewModel.Gender = "f";
                        break;
                    default:
                        _PageViewModel.Gender = "";
                        break;
                }
            }
            else
            {
                _PageViewModel.Gender = "";
            }
            DateParseResponse pr = await GetPasportValidDate(_PageViewModel.Surnames, _PageViewModel.Names);
            return true;
        }

        IdentityDataModel.eValidity validity = _PageViewModel.ISValid();
        _IdentityDataModel.SetValidity(validity);
        return validity == IdentityDataModel.eValidity.valid;
    }
}
