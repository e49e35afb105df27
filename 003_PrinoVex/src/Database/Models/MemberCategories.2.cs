namespace PrinoVex.Database.Models;

/// <summary>
/// Member category with a name, a picture URL and a document count.
/// </summary>
public class MemberCategories : BaseDbModel
{
    private string _categoryName;

    private string _pictureUrl;

    private int _documentCount;
}
