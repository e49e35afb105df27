/*
 * A class holding only one private boolean field and four private string fields.
 */
namespace PrinoVex.Database.Helpers;

public class EncryptionResponse
{
    private bool IV;
    private string Message;
    private string Secret;
    private string Challenge;
    private string Challenged;
}
