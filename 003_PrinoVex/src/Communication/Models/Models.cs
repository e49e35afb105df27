/*
 * Declares four empty request types that take everything from ClientConnectBase, so they differ
 * only by type.
 */
namespace PrinoVex.Communication.Models
{
  internal class RequestDeltaSyncClientConnect : ClientConnectBase
  {
  }

  internal class RequestLiveSyncClientConnect : ClientConnectBase
  {
  }

  internal class RequestMobileAnnounceClientConnect : ClientConnectBase
  {
  }

  internal class RequestPaymentProcessorConnect : ClientConnectBase
  {
  }
}
