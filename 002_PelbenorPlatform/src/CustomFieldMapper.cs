/*
 * Declares an empty CustomFieldMapper class in Pelbenor.Platform.
 */
using Pelbenor.Mapping;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform
{
    public class CustomFieldMapper
    {
    }

   
}
