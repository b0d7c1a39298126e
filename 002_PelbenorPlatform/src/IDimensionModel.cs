/*
 * A dimension entity with an ID and a dimension number.
 */
namespace Pelbenor.Platform;

public interface IDimensionModel
{
	int ID { get; set; }

	int GetDimensionNumber();
}
