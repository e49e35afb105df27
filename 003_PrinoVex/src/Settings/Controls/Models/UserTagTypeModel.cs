/*
 * Observable model of a user tag type that mirrors a UserTagTypes database row. Each setter goes
 * through SetProperty, which raises change notifications only when the value actually differs. The
 * two Bind overloads convert in both directions: one builds a new model from a row, and the other
 * writes edits back onto an existing row. IsValid checks that both text fields are filled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using System.ComponentModel;

namespace PrinoVex.Settings.Controls.Models;

public class UserTagTypeModel : ObservableObject
{
	private Guid _RowGuid;
	private string _Abbreviation;
	private string _Description;
	private int _DisplayOrder;

	public Guid RowGuid
	{
		get
		{
			return _RowGuid;
		}
		set
		{
			SetProperty(ref _RowGuid, value);
		}
	}

	public string Abbreviation
	{
		get
		{
			return _Abbreviation;
		}
		set
		{
			SetProperty(ref _Abbreviation, value);
		}
	}

	public string Description
	{
		get
		{
			return _Description;
		}
		set
		{
			SetProperty(ref _Description, value);
		}
	}

	public int DisplayOrder
	{
		get
		{
			return _DisplayOrder;
		}
		set
		{
			SetProperty(ref _DisplayOrder, value);
		}
	}

	public bool IsValid()
	{
		// Whitespace-only text counts as missing, so " " fails. DisplayOrder is not checked, so
		// any number passes.
		if (string.IsNullOrWhiteSpace(Abbreviation))
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(Description))
		{
			return false;
		}
		return true;
	}

	public static UserTagTypeModel Bind(UserTagTypes source) => new UserTagTypeModel()
	{
		RowGuid = source.RowGuid,
		Abbreviation = source.Abbreviation,
		Description = source.Description,
		DisplayOrder = source.DisplayOrder
	};

	/// <summary>
	/// RowGuid is not written back, so the target row keeps its own identity whatever the model
	/// holds.
	/// </summary>
	public static void Bind(UserTagTypes target, UserTagTypeModel source)
	{
		target.Abbreviation = source.Abbreviation;
		target.Description = source.Description;
		target.DisplayOrder = source.DisplayOrder;
	}
}
