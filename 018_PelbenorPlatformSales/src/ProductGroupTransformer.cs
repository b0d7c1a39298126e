/*
 * Defines an empty product group transformer with only a default constructor.
 */
namespace Pelbenor.Platform.Sales
{

    public class ProductGroupTransformer
    {
        public ProductGroupTransformer()
        {
        }
    }
}
