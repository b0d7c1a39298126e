using Pelbenor.BizFactory;

namespace Pelbenor.Import.Settings
{
    /// <summary>The client's import settings (c..ClientImportSettings): the folder the import reads files from.</summary>
    public class ClientImportSettings
    {
        public string LocalFolder { get; private set; }

        public static ClientImportSettings Get()
        {
            return new ClientImportSettings
            {
                LocalFolder = PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT TOP 1 LocalFolder FROM c..ClientImportSettings", "")
            };
        }
    }
}
