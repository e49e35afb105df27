/*
 * Carries the Guid of one canteen item as a settable property.
 */
using PrinoVex.Database.Models;

namespace PrinoVex.Canteen.Models;

internal class CanteenMetaData
{
	public Guid ItemGuid { get; set; }
}
