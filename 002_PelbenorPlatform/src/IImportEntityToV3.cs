/*
 * Contract for importing platform entities into V3: a display name, fetching the entities, and an
 * import run with cancellation and progress reporting. The generic form adds typed List<T>
 * versions beside the untyped IList ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform;

public interface IImportEntityToV3
{
	string GetEntityDisplayName(bool isPlural);

	Task<IList> GetEntities(PlatformSession session, bool includeExistingInV3);

	Task<ImportResult> ImportToV3(IList entites, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress);
}
public interface IImportEntityToV3<T> : IImportEntityToV3
{
	new Task<List<T>> GetEntities(PlatformSession session, bool includeExistingInV3);

	Task<ImportResult> ImportToV3(List<T> entites, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress);
}
