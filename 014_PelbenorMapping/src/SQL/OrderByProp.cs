/*
 * Names a property to sort by and the sort direction; the private constructor means instances come
 * only from the Ascending and Descending factories.
 */
namespace Pelbenor.Mapping.SQL
{
    public class OrderByProp
    {
        public string PropertyName { get; set; }
        public bool OrderByDescending { get; set; }

        private OrderByProp(string propName, bool orderByDescending)
        {
            PropertyName = propName;
            OrderByDescending = orderByDescending;
        }

        public static OrderByProp Ascending(string propName)
        {
            return new OrderByProp(propName, false);
        }

        public static OrderByProp Descending(string propName)
        {
            return new OrderByProp(propName, true);
        }
    }
}
