using System;
using SQLite;

namespace PrinoVex.Database.Models;

// WeaponTypes
public class WeaponTypes : BaseModelOld
{
	//Type code
	private string _type;

	//Type description
	private string _description;
}
