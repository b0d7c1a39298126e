namespace Pelbenor.Platform.Transformers
{
    public class UMPayRollTransformer
    {
        /// <summary>Fixed service route for payroll statistics.</summary>
        public string APIRoute => "api/statistics";
    }
}
