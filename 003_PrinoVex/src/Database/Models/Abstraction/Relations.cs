namespace PrinoVex.Database.Models.Abstraction;

// Markers the table models carry for the records they point at (member, wallet, weapon owner,
// caliber); nothing reads a member through them.
public interface IMemberRelation;

public interface IWalletRelation;

public interface IWeaponOwnership;

public interface ICaliberRelation;
