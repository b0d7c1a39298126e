/*
 * Holds the data of one sub-entity: audit fields, organization number, municipality, status and
 * aga zone and rule values. It also holds links to a business relation, custom values and a
 * superior organization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport {
    public class SubEntity
    {
        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public bool Deleted { get; set; }

        public int SuperiorOrganizationID { get; set; }

        public double freeAmount { get; set; }

        public int BusinessRelationID { get; set; }

        public string MunicipalityNo { get; set; }

        public string OrgNumber { get; set; }

        public int StatusCode { get; set; }

        public int AgaZone { get; set; }

        public int AgaRule { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime UpdatedAt { get; set; }

        public int ID { get; set; }

        public BusinessRelation BusinessRelationInfo { get; set; }

        /// <summary>
        /// SuperiorOrganizationID and SuperiorOrganization refer to another SubEntity, so
        /// sub-entities can link up to a parent organization.
        /// </summary>
        public SubEntity SuperiorOrganization { get; set; }

        public CustomValues CustomValues { get; set; }
    }
}
