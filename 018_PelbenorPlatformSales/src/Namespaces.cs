// Namespaces that CustomerTransformer and OrderTransformer import but use nothing from.
namespace Pelbenor.BizFactory.Context.Impl { }
namespace Pelbenor.Platform.APIMap.Models { }
namespace Pelbenor.Platform.Sales.Models { }
