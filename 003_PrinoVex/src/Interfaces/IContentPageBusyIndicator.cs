/*
 * Its one member is internal, so it is reachable only within this assembly.
 */
namespace PrinoVex.Interfaces;

internal interface IContentPageBusyIndicator
{
    internal void ShutDownMessages(string title);
}
