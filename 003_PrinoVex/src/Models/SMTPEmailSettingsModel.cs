/*
 * Holds SMTP mail settings in plain private fields that can be reached two ways: through public
 * properties, or through private static step methods that each read or write one field on a given
 * instance. Both routes share the same backing fields, so a value set one way is seen the other
 * way. Each step takes state, exit and resume by reference, leaves state and resume unchanged, and
 * writes a code into exit.
 */
namespace PrinoVex.Models;

public partial class SMTPEmailSettingsModel
{
    private string host;

    private string port;

    private string userName;

    private string password;

    private bool enableSsl;

    private string senderAddress;

    private string senderName;

    private string recipientAddress;

    private string subject;

    private string body;

    /// <summary>
    /// Static, so one array is shared by every instance of the type.
    /// </summary>
    private static nint[] stateHandlers;

    /// <summary>
    /// Runs once, before the type is first used, and only calls the empty set-up method below.
    /// </summary>
    static SMTPEmailSettingsModel()
    {
        AppDomainManagerInitializationOptionsgetIsNull();
    }

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void AppDomainManagerInitializationOptionsgetIsNull() { }

    /// <summary>
    /// These seven properties pass straight through to the private fields, so setting ServerName
    /// has the same effect as SetHostStep, and reading it matches GetHostStep. Values are stored
    /// exactly as given, with no checks. The port is kept as a string, so both "587" and "abc" are
    /// accepted.
    /// </summary>
    public string ServerName { get => host; set => host = value; }
    public string SmtpPort { get => port; set => port = value; }
    public string Username { get => userName; set => userName = value; }
    public string Password { get => password; set => password = value; }
    public bool UseSSL { get => enableSsl; set => enableSsl = value; }
    public string FromEmailAddress { get => senderAddress; set => senderAddress = value; }
    public string ToEmailAddress { get => recipientAddress; set => recipientAddress = value; }
    /// <summary>
    /// These three are auto-properties with their own hidden storage, and no step method reads or
    /// writes them.
    /// </summary>
    public string Description { get; set; }
    public string AuthenticationMethod { get; set; }
    public string ConnectionSecurity { get; set; }

    /// <summary>
    /// Stores the value in the same field that FromEmailAddress exposes, then sets exit to 0.
    /// </summary>
    private static void SetSenderAddressStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.senderAddress = value;
        exit = 0;
    }

    private static string GetSenderAddressStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.senderAddress;
        exit = 0;
        return value;
    }

    /// <summary>
    /// No property declared here exposes senderName, subject or body, so steps like this one are
    /// how those fields are set and read.
    /// </summary>
    private static void SetSenderNameStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.senderName = value;
        exit = 0;
    }

    /// <summary>
    /// Returns the password exactly as it is stored, which is the same value the Password property
    /// gives.
    /// </summary>
    private static string GetPasswordStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.password;
        exit = 0;
        return value;
    }

    private static void SetPortStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.port = value;
        exit = 0;
    }

    private static string GetBodyStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.body;
        exit = 0;
        return value;
    }

    private static void SetSubjectStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.subject = value;
        exit = 0;
    }

    private static string GetSubjectStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.subject;
        exit = 0;
        return value;
    }

    private static void SetHostStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.host = value;
        exit = 0;
    }

    private static string GetPortStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.port;
        exit = 0;
        return value;
    }

    /// <summary>
    /// Returns the host like the other getters do, but writes 1 into exit where every other step in
    /// this class writes 0.
    /// </summary>
    private static string GetHostStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.host;
        exit = 1;
        return value;
    }

    /// <summary>
    /// Stores the flag that UseSSL reads; it stays false until it is set.
    /// </summary>
    private static void SetEnableSslStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, bool value)
    {
        target.enableSsl = value;
        exit = 0;
    }

    private static void SetBodyStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.body = value;
        exit = 0;
    }

    private static void SetPasswordStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.password = value;
        exit = 0;
    }

    private static bool GetEnableSslStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        bool value = target.enableSsl;
        exit = 0;
        return value;
    }

    private static void SetRecipientAddressStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.recipientAddress = value;
        exit = 0;
    }

    private static void SetUserNameStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target, string value)
    {
        target.userName = value;
        exit = 0;
    }

    private static string GetUserNameStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.userName;
        exit = 0;
        return value;
    }

    private static string GetRecipientAddressStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.recipientAddress;
        exit = 0;
        return value;
    }

    private static string GetSenderNameStep(ref int state, ref int exit, ref int resume, SMTPEmailSettingsModel target)
    {
        string value = target.senderName;
        exit = 0;
        return value;
    }
}
