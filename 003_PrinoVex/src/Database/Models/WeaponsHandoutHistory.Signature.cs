using System;
using SQLite;
using PrinoVex.Database.MetaData;

namespace PrinoVex.Database.Models;

// Weapon handout history model
public partial class WeaponsHandoutHistory
{
	// Link to Weapons
	private Guid _weaponsId;

	// Link to the Person who takes the Weapon
	private Guid _personId;

	// Signer reference
	private Guid _signerId;

	// Signature date
	private DateTime _signerDate;

	// Created date
	private DateTime _dateCreated;

	// PDF unique identifier
	private Guid _pdfUUID;

	// Signature is filled
	private bool _signed;
}
