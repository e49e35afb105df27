/*
 * Declares an empty service class that holds no state or members.
 */
namespace PrinoVex.Shared.Services.Api;

public class CisRestApiService
{
}
