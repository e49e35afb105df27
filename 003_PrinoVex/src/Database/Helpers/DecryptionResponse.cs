/*
 * A class holding only one private boolean field and one private string field.
 */
namespace PrinoVex.Database.Helpers;

public class DecryptionResponse
{
    private bool Message;
    private string Password;
}
