// Namespaces that AccountMapping, AccountMappingRepository and AccountTransformer import but use nothing from.
namespace Pelbenor.Mapping.Extensions { }
namespace Pelbenor.Platform.Transform { }
