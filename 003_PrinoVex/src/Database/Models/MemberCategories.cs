/*
 * Member category row with a Name and a nullable decimal AbonnementsGeld, which may be left empty.
 */
using SQLite;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(MemberCategories))]
public partial class MemberCategories : DatabaseModelBase
{
    public string Name { get; set; }
    public decimal? AbonnementsGeld { get; set; }
}
