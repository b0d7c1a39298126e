/*
 * Copies web platform employees into the V3 payroll tables, matched by employee number.
 * GetEntities fetches employees with their business relation and, unless told otherwise, drops
 * those whose number V3 already has. ImportToV3 walks the list in order. A new employee gets a
 * name row under the next key, an employee row, any address, phone and e-mail, and a link to the
 * web ID. An existing one gets its name updated. Both then get their employee details updated.
 * Each write runs at once as its own command, so a failure or cancel leaves the earlier writes in
 * place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Mapping;
using Pelbenor.Platform.Helpers;

namespace Pelbenor.Platform.Payroll
{
    /// <summary>
    /// Imports the web company's employees (api/biz/employees) into the V3 payroll register, keyed by
    /// employee number: a new employee gets its name (c..c_name), employee row (c..tl_Employee),
    /// address, phone, e-mail and a link to the web employee; an existing one (fetched only when
    /// existing employees are included) gets its name and employee row updated.
    /// </summary>
    public class EmployeeImporter : IImportEntityToV3<Employee>, IImportEntityToV3
    {
        public string GetEntityDisplayName(bool isPlural)
        {
            return isPlural ? "Ansatte" : "Ansatt";
        }

        /// <summary>
        /// Typed list returned as IList for the non-generic interface.
        /// </summary>
        async Task<IList> IImportEntityToV3.GetEntities(PlatformSession session, bool includeExistingInV3)
        {
            return await GetEntities(session, includeExistingInV3);
        }

        public async Task<List<Employee>> GetEntities(PlatformSession session, bool includeExistingInV3)
        {
            // The expand is needed because name, address, phone, e-mail and bank account all come
            // from BusinessRelationInfo.
            var employees = await session.Get<List<Employee>>("api/biz/employees?expand=BusinessRelationInfo");
            var existing = GetV3NameIds();
            return employees.Where(e => includeExistingInV3 || !existing.ContainsKey(e.EmployeeNumber)).ToList();
        }

        public async Task<ImportResult> ImportToV3(IList entites, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress)
        {
            // Only a List<Employee> is accepted. Anything else throws here, before the try that
            // turns errors into ImportResult.Fail.
            var employees = entites as List<Employee> ?? throw new ArgumentException("Can not import employees. Entites of wrong type");
            return await ImportToV3(employees, session, cancelToken, progress);
        }

        /// <summary>
        /// Runs synchronously and wraps its result in a completed task. Any exception becomes
        /// ImportResult.Fail.
        /// </summary>
        public Task<ImportResult> ImportToV3(List<Employee> employees, PlatformSession session, CancellationToken cancelToken, IProgress<ImportProgressData> progress)
        {
            try
            {
                // Read once and updated after each insert, so a repeated employee number later in
                // the list is updated instead of inserted twice.
                var nameIds = GetV3NameIds();
                for (int i = 0; i < employees.Count; i++)
                {
                    // Checked before each employee. Those already written stay written.
                    if (cancelToken.IsCancellationRequested)
                        return Task.FromResult(ImportResult.Canceled());
                    var e = employees[i];
                    // An employee without a relation gets an empty one, so its name and contact
                    // fields are null.
                    var relation = e.BusinessRelationInfo ?? new BusinessRelation();
                    bool isNew = !nameIds.TryGetValue(e.EmployeeNumber, out int nameId);
                    if (isNew)
                    {
                        // The new key comes from the next free Id of c..c_name.
                        nameId = MappingUtils.GetNextPK("c..c_name", "Id");
                        Execute("INSERT INTO c..c_name (Id, Name) VALUES (@id, @name)", ("@id", nameId), ("@name", relation.Name));
                        // Only number and name link are inserted. The other fields come from the
                        // shared UPDATE below, for new and existing employees alike.
                        Execute("INSERT INTO c..tl_Employee (EmployeeNumber, NameId) VALUES (@no, @nameId)", ("@no", e.EmployeeNumber), ("@nameId", nameId));
                        if (relation.InvoiceAddress != null)
                            Execute("INSERT INTO c..c_address (NameLink, Address, Address2, Postal_code, City, Country_Code, Country, mail) VALUES (@id, @a1, @a2, @zip, @city, @cc, @country, 1)",
                                ("@id", nameId), ("@a1", relation.InvoiceAddress.AddressLine1), ("@a2", relation.InvoiceAddress.AddressLine2), ("@zip", relation.InvoiceAddress.PostalCode),
                                ("@city", relation.InvoiceAddress.City), ("@cc", relation.InvoiceAddress.CountryCode), ("@country", relation.InvoiceAddress.Country));
                        if (!string.IsNullOrWhiteSpace(relation.DefaultPhone?.Number))
                            Execute("INSERT INTO c..c_phone (NameLink, Phone, PhoneType, standard) VALUES (@id, @phone, 150101, 1)", ("@id", nameId), ("@phone", relation.DefaultPhone.Number));
                        if (!string.IsNullOrWhiteSpace(relation.DefaultEmail?.EmailAddress))
                            Execute("INSERT INTO c..c_email (NameLink, mailadr, standard) VALUES (@id, @mail, 1)", ("@id", nameId), ("@mail", relation.DefaultEmail.EmailAddress));
                        // Ties the V3 employee number to the web employee's ID.
                        PlatformEntityLinkHelper.AddLink("tl_Employee", e.EmployeeNumber, "", e.ID);
                        nameIds[e.EmployeeNumber] = nameId;
                    }
                    else
                    {
                        Execute("UPDATE c..c_name SET Name = @name WHERE Id = @id", ("@id", nameId), ("@name", relation.Name));
                    }
                    // An unset BirthDate (DateTime.MinValue) is stored as null. Bank fields are
                    // null when there is no default account, and PaymentInterval is stored as its
                    // int value.
                    Execute("UPDATE c..tl_Employee SET SosialSecurityNumber = @ssn, BirthDate = @birth, international_ident = @intId, BancAccount = @account, IbanNr = @iban, " +
                            "PaymentInterval = @interval, Kommentar = @text WHERE EmployeeNumber = @no",
                        ("@no", e.EmployeeNumber), ("@ssn", e.SocialSecurityNumber), ("@birth", e.BirthDate == DateTime.MinValue ? (object)null : e.BirthDate),
                        ("@intId", e.InternationalID), ("@account", relation.DefaultBankAccount?.AccountNumber), ("@iban", relation.DefaultBankAccount?.IBAN),
                        ("@interval", (int)e.PaymentInterval), ("@text", e.FreeText));
                    var logElement = new PlatformAPILogElement { LogTime = DateTime.Now, EntityName = GetEntityDisplayName(false), Action = isNew ? "POST" : "PUT",
                        Message = $"{relation.Name} {(isNew ? "importert" : "oppdatert")}", LocalID = e.EmployeeNumber, PlatformID = e.ID };
                    // Percent done after each employee, in integer division: employee 3 of 8 gives
                    // 300/8 = 37. Count is at least 1 inside the loop.
                    progress?.Report(new ImportProgressData((i + 1) * 100 / employees.Count, $"Importerer ansatt {e.EmployeeNumber}", logElement));
                }
                return Task.FromResult(ImportResult.Ok());
            }
            catch (Exception ex)
            {
                return Task.FromResult(ImportResult.Fail(ex));
            }
        }

        /// <summary>Employee number -> name id of the employees in V3.</summary>
        private static Dictionary<int, int> GetV3NameIds()
        {
            // A failed query throws with the connection's last error. ToDictionary throws if V3
            // holds one employee number twice.
            if (!PelbenorContextSingleton.Get().RunSqlQuery("SELECT EmployeeNumber, NameId FROM c..tl_Employee", out DataTable table))
                throw new Exception("Kunne ikke lese ansatte i V3. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon());
            return table.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["EmployeeNumber"]), r => Convert.ToInt32(r["NameId"]));
        }

        private static void Execute(string sql, params (string Name, object Value)[] values)
        {
            var context = PelbenorContextSingleton.Get();
            // The SQL is translated by the context before it runs.
            var command = new AdoCommand(context.GetConnection()) { CommandText = context.TranslateSql(sql) };
            foreach (var v in values)
                command.AddParameter(v.Name, v.Value, v.Value is int ? adoDataType.INTEGER : v.Value is DateTime ? adoDataType.DATETIME : adoDataType.VARCHAR, 0);
            // A failed command throws with its error. ImportToV3 catches it and returns Fail.
            if (!command.Execute())
                throw new Exception("Lagring av ansatt i V3 feilet. " + command.LastError);
        }
    }
}
