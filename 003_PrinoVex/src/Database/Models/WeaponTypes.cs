using System;
using SQLite;

namespace PrinoVex.Database.Models;

// WeaponTypes
public class WeaponTypes : DatabaseModelBase
{
	//Type code
	private string _type;

	//Type description
	private string _description;
    public string Name { get; set; }
    public string Description { get; set; }
}
