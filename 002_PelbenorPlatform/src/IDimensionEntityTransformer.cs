/*
 * A transformer that also carries V3 and platform dimension type numbers.
 */
namespace Pelbenor.Platform;

public interface IDimensionEntityTransformer : IV3EntityTransformer
{
	int V3DimensionTypeID { get; }

	void SetDimensionType(int v3DimensionTypeNumber, int platformDimensionTypeNumber, string displayName);
}
