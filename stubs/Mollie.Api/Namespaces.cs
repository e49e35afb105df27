// Part of the Mollie.Api stand-in: namespaces that PrinoVex files name in a using directive without
// calling anything in them; one marker type each makes the namespace exist.
namespace Mollie { internal static class NamespaceMarker { } }
namespace Mollie.Api { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Address { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Error { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Mandate { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Onboarding { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Organization { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Payment { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Payment.Refund { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Payment.Request.PaymentSpecificParameters { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.PaymentMethod { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.PaymentMethod.Activate { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.PaymentMethod.Request { internal static class NamespaceMarker { } }
namespace Mollie.Api.Models.Terminal { internal static class NamespaceMarker { } }
