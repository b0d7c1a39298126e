/*
 * Contract for sending one entity through a platform session.
 */
using System.Threading.Tasks;

namespace Pelbenor.Platform;

public interface IEntitySender
{
	Task<APIResponse> SendEntity(PlatformSession session, object entity);
}
