using PrinoVex.Helper;

namespace PrinoVex.Database.Models;

/// <summary>
/// Name and value pair, with the value held as a string.
/// </summary>
public class Setting : BaseModelOld
{
    private string _name;
    private string _value;
}
