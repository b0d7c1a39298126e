/*
 * Holds a platform wage type's ID, number and name for a choice list; NumberAndName joins number
 * and name with a space.
 */
namespace Pelbenor.Platform.PayrollExport
{
    public class WageTypeNumberAndName
    {
        public int ID { get; }
        public int Number { get; }
        public string Name { get; }

        public string NumberAndName => Number.ToString() + " " + Name;

        public WageTypeNumberAndName(int id, int number, string name)
        {
            ID = id;
            Number = number;
            Name = name;
        }
    }
}
