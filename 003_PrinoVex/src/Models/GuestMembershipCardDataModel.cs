namespace PrinoVex.Models;

public partial class GuestMembershipCardDataModel {
	/// <summary>
	/// Eight independent text slots for the card; no setter validates, trims or rejects its value,
	/// so null or empty strings are stored as given.
	/// </summary>
	private string value1;
	private string value2;
	private string value3;
	private string value4;
	private string value5;
	private string value6;
	private string value7;
	private string value8;
	private static nint[] staticMethodTable;

	/// <summary>
	/// Every accessor here is static and receives the model explicitly; state and flags are passed
	/// by reference but never read or written in this class.
	/// </summary>
	private static string GetValue2(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value2;
		next = 0;
		return result;
	}

	private static string GetValue4(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value4;
		next = 0;
		return result;
	}

	/// <summary>
	/// Setters only assign the field and reset next to 0; storing the same value twice has no
	/// further effect.
	/// </summary>
	private static void SetValue4(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value4 = value;
		next = 0;
	}

	private static string GetValue1(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value1;
		// This is the only accessor in the class that writes 1 to next; every other getter and
		// setter writes 0, so callers branching on next treat the first value differently.
		next = 1;
		return result;
	}

	private static void SetValue8(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value8 = value;
		next = 0;
	}

	private static void SetValue5(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value5 = value;
		next = 0;
	}

	private static void SetValue3(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value3 = value;
		next = 0;
	}

	private static string GetValue6(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value6;
		next = 0;
		return result;
	}

	private static string GetValue3(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value3;
		next = 0;
		return result;
	}

	private static string GetValue5(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value5;
		next = 0;
		return result;
	}

	private static string GetValue8(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value8;
		next = 0;
		return result;
	}

	private static void SetValue2(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value2 = value;
		next = 0;
	}

	private static void SetValue7(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value7 = value;
		next = 0;
	}

	private static string GetValue7(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model) {
		string result = model.value7;
		next = 0;
		return result;
	}

	private static void SetValue1(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value1 = value;
		next = 0;
	}

	private static void SetValue6(ref int state, ref int next, ref int flags, GuestMembershipCardDataModel model, string value) {
		model.value6 = value;
		next = 0;
	}

	/// <summary>
	/// Runs once per type before first use, so any static accessor sees the statics already set up.
	/// </summary>
	static GuestMembershipCardDataModel() => InitializeStatics();
}
