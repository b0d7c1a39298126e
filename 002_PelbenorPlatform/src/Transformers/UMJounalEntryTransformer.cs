/*
 * Gives the API route for statistics requests.
 */
namespace Pelbenor.Platform.Transformers
{
    public class UMJounalEntryTransformer
    {
        public string APIRoute => "api/statistics";
    }
}
