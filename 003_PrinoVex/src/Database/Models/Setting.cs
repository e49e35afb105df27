
/*
 * Stores one named setting as a row holding a key string and a value string.
 */
namespace PrinoVex.Database.Models;

public partial class Setting : DatabaseModelBase
{
    private string _name;
    private string _value;

    public string Key { get => _name; set => _name = value; }
    public string Value { get => _value; set => _value = value; }
}
