/*
 * Holds the data of a guest membership card as plain strings: surname, first name, birth date and
 * place, address, postcode and city, membership number, _knsaNumber and _memberFoto. No public
 * property appears here. Each field is reached through a static Get or Set helper that takes the
 * model as an explicit argument, touches only that one field, and writes a code to the ref next
 * parameter. The static constructor runs InitializeStatics once before the type is first used.
 */
namespace PrinoVex.Models;

public partial class GuestMembershipCardDataModel {
	/// <summary>
	/// None of the eight fields has an initialiser, so each stays null until its setter runs.
	/// </summary>
	private string _surname;
	private string _firstname;
	private string _dobAndPlace;
	private string _adres;
	private string _zipcodeCity;
	private string _membershipNumber;
	private string _knsaNumber;
	private string _memberFoto;
	private static nint[] staticMethodTable;

	private static string GetFirstname(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._firstname;
		next = 0;
		return result;
	}

	private static string GetAdres(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._adres;
		next = 0;
		return result;
	}

	/// <summary>
	/// Setters store the value with no check, so null, empty or over-long strings are kept as they
	/// are.
	/// </summary>
	private static void SetAdres(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._adres = value;
		next = 0;
	}

	/// <summary>
	/// The only helper in this class that reports 1 through next; every other getter and setter
	/// reports 0.
	/// </summary>
	private static string GetSurname(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._surname;
		next = 1;
		return result;
	}

	/// <summary>
	/// Takes the photo as a string like the other fields, and nothing here checks or converts its
	/// content.
	/// </summary>
	private static void SetMemberFoto(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._memberFoto = value;
		next = 0;
	}

	private static void SetZipcodeCity(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._zipcodeCity = value;
		next = 0;
	}

	private static void SetDobAndPlace(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._dobAndPlace = value;
		next = 0;
	}

	private static string GetMembershipNumber(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._membershipNumber;
		next = 0;
		return result;
	}

	private static string GetDobAndPlace(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._dobAndPlace;
		next = 0;
		return result;
	}

	private static string GetZipcodeCity(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._zipcodeCity;
		next = 0;
		return result;
	}

	/// <summary>
	/// Hands back the stored reference, which is null when SetMemberFoto has never run.
	/// </summary>
	private static string GetMemberFoto(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._memberFoto;
		next = 0;
		return result;
	}

	private static void SetFirstname(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._firstname = value;
		next = 0;
	}

	private static void SetKnsaNumber(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._knsaNumber = value;
		next = 0;
	}

	private static string GetKnsaNumber(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model._knsaNumber;
		next = 0;
		return result;
	}

	private static void SetSurname(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._surname = value;
		next = 0;
	}

	private static void SetMembershipNumber(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model._membershipNumber = value;
		next = 0;
	}

	/// <summary>
	/// Runs before any static helper is called or any instance is made.
	/// </summary>
	static GuestMembershipCardDataModel() => InitializeStatics();
}
