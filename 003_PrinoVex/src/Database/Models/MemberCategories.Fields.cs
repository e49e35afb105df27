/*
 * Private fields for a member category's name, picture URL and document count.
 */
namespace PrinoVex.Database.Models;

public partial class MemberCategories
{
    private string _categoryName;

    private string _pictureUrl;

    private int _documentCount;
}
