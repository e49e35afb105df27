namespace PrinoVex.Models;

// The ID card templates the introducee enrolment matches a read ID row against (EnrollMemberIntroduceePage).

/// <summary>The kinds of field an ID card template holds.</summary>
public enum IdentityFieldTypes
{
    Id,
    Nationality,
    CityOfResidence,
}

/// <summary>One field of an ID card template: its kind and the value it holds on the card.</summary>
public class IdTemplateFieldModel
{
    public IdentityFieldTypes IdentityFieldType { get; set; }
    public string FieldValue { get; set; } = string.Empty;
}

/// <summary>The template a read ID row matched, with the values taken from it.</summary>
public class TemplateDetectionModel
{
    public string Id { get; set; } = string.Empty;
    public string Nationality { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public IdCardDataModel? CardResult { get; set; }
    public string TemplateChecksum { get; set; } = string.Empty;
}

/// <summary>A read ID row and what it matched, as the page keeps it (SaveCardMatch).</summary>
public class CardMatchModel
{
    public string Template { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public string Nationality { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string DateOfBirth { get; set; } = string.Empty;
    public string CityOfResidence { get; set; } = string.Empty;
    public string ExtractedId { get; set; } = string.Empty;
    public IdCardDataModel? CardResult { get; set; }
}
