namespace Pelbenor.Platform.Models
{
    /// <summary>A company (tenant) the signed-in user can reach, as listed by api/init/companies.</summary>
    public class Company
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string OrganizationNumber { get; set; }
        public bool IsTest { get; set; }
    }
}
