namespace PrinoVex;

/// <summary>The texts of the introducee enrolment (EnrollMemberIntroduceePage).</summary>
public static class LanguageResources
{
    public const string EnrollMemberIntorduceePage_Dialog_MissinData_DialogTitle_Text = "Gegevens ontbreken";
    public const string EnrollMemberIntorduceePage_Dialog_MissinData_DialogContent_Text = "Vul de gegevens van het lid en van de introducee volledig in en maak een foto van het identiteitsbewijs.";
    public const string EnrollMemberIntorduceePage_Dialog_MissinData_Accept_Button_Text = "Okay";
    public const string EnrollMemberIntorduceePage_Log_1_Text = "Introducee aangemeld met identiteitsbewijs";
}
