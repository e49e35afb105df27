// Stand-in for EASendMail: a mail message, the server it goes to and a client that sends it. SMTP is
// handed to MailKit; the Exchange (EWS) transport is a plain stand-in that keeps what it was given.
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace EASendMail;

public enum ServerProtocol { SMTP, ExchangeEWS, ExchangeWebDav }
public enum SmtpConnectType { ConnectNormal, ConnectTryTLS, ConnectSSLAuto, ConnectSTARTTLS, ConnectDirectSSL }
public enum SmtpAuthType { AuthAuto, AuthLogin, AuthPlain, AuthCramMd5, AuthMsn, AuthNtlm, XOAUTH2 }

public partial class MailAddress
{
    public MailAddress(string address) { Address = address; }
    public string Address { get; }
    public static implicit operator MailAddress(string address) => new(address);
    public override string ToString() => Address;
}

public partial class AddressCollection : List<MailAddress>
{
    public void Add(string address) => Add(new MailAddress(address));
}

public partial class SmtpMail
{
    internal readonly List<(string Name, byte[] Data)> Attachments = [];

    /// <summary>The key is kept as given; this stand-in has no licensing of its own.</summary>
    public SmtpMail(string licenseCode) { LicenseCode = licenseCode; }
    public string LicenseCode { get; }
    public MailAddress? From { get; set; }
    public AddressCollection To { get; set; } = [];
    public AddressCollection Cc { get; set; } = [];
    public AddressCollection Bcc { get; set; } = [];
    public MailAddress? ReplyTo { get; set; }
    public MailAddress? ReturnPath { get; set; }
    public string Subject { get; set; } = "";
    public string HtmlBody { get; set; } = "";
    public string TextBody { get; set; } = "";

    public void AddAttachment(string fileName, byte[] content) => Attachments.Add((fileName, content));
    public void AddAttachment(string fileName) => Attachments.Add((Path.GetFileName(fileName), File.ReadAllBytes(fileName)));

    internal MimeMessage ToMime()
    {
        MimeMessage message = new();
        if (From is not null) message.From.Add(MailboxAddress.Parse(From.Address));
        message.To.AddRange(To.Select(a => MailboxAddress.Parse(a.Address)));
        message.Cc.AddRange(Cc.Select(a => MailboxAddress.Parse(a.Address)));
        message.Bcc.AddRange(Bcc.Select(a => MailboxAddress.Parse(a.Address)));
        if (ReplyTo is not null) message.ReplyTo.Add(MailboxAddress.Parse(ReplyTo.Address));
        message.Subject = Subject;
        BodyBuilder body = new() { HtmlBody = HtmlBody.Length > 0 ? HtmlBody : null, TextBody = TextBody.Length > 0 ? TextBody : null };
        foreach ((string name, byte[] data) in Attachments) body.Attachments.Add(name, data);
        message.Body = body.ToMessageBody();
        return message;
    }
}

public partial class SmtpServer
{
    public SmtpServer(string server) { Server = server; }
    public SmtpServer(string server, int port) { Server = server; Port = port; }
    public string Server { get; set; }
    public int Port { get; set; } = 25;
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    public ServerProtocol Protocol { get; set; } = ServerProtocol.SMTP;
    public SmtpConnectType ConnectType { get; set; } = SmtpConnectType.ConnectSSLAuto;
    public SmtpAuthType AuthType { get; set; } = SmtpAuthType.AuthAuto;
}

public partial class SmtpClient
{
    /// <summary>What went to an Exchange server: this stand-in has none to reach and keeps the messages here.</summary>
    public static List<(SmtpServer Server, SmtpMail Mail)> ExchangeOutbox { get; } = [];

    public void SendMail(SmtpServer server, SmtpMail mail)
    {
        if (server.Protocol != ServerProtocol.SMTP)
        {
            lock (ExchangeOutbox) ExchangeOutbox.Add((server, mail));
            return;
        }
        using MailKit.Net.Smtp.SmtpClient client = new();
        SecureSocketOptions security = server.ConnectType switch
        {
            SmtpConnectType.ConnectNormal => SecureSocketOptions.None,
            SmtpConnectType.ConnectTryTLS => SecureSocketOptions.StartTlsWhenAvailable,
            SmtpConnectType.ConnectSTARTTLS => SecureSocketOptions.StartTls,
            SmtpConnectType.ConnectDirectSSL => SecureSocketOptions.SslOnConnect,
            _ => SecureSocketOptions.Auto,
        };
        client.Connect(server.Server, server.Port, security);
        if (server.User.Length > 0 && client.IsAuthenticated == false && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
        {
            if (server.AuthType == SmtpAuthType.XOAUTH2) client.Authenticate(new SaslMechanismOAuth2(server.User, server.Password));
            else client.Authenticate(server.User, server.Password);
        }
        client.Send(mail.ToMime());
        client.Disconnect(true);
    }

    public Task SendMailAsync(SmtpServer server, SmtpMail mail) => Task.Run(() => SendMail(server, mail));
}
