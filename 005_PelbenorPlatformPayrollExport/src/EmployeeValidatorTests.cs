/*
 * NUnit tests that run EmployeeValidator.Validate on single Employee objects and count the
 * returned entries by description text and result type. Each test builds a fresh validator over
 * one shared CommonEntities holding an empty employee list. Failing cases expect at least one
 * Error entry for a rule's description. Passing cases expect no Error and exactly one Ok entry
 * under that same description, so the validator reports passing rules too.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Pelbenor.Platform;
using Pelbenor.Platform.Accounting;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    [TestFixture]
    internal class EmployeeValidatorTests
    {
        /// <summary>
        /// NUnit uses one fixture instance by default, so every test shares this object; no test
        /// adds employees to it.
        /// </summary>
        CommonEntities _commonEntities = withNoEmployees();

        // CommonEntities refuses a null session and loads its lists only over HTTP: this one holds an
        // empty list of the platform's employees, which the validator's last rules read.
        static CommonEntities withNoEmployees()
        {
            // Skips the constructor, so no session is needed, but every field, including the
            // lists, stays at its default until set below.
            var entities = (CommonEntities)FormatterServices.GetUninitializedObject(typeof(CommonEntities));
            // Looked up by name: if the private field is renamed, GetField returns null and this
            // throws while the fixture is built, failing every test.
            typeof(CommonEntities).GetField("_lists", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(entities, new Dictionary<Type, object> { { typeof(Employee), new List<Employee>() } });
            return entities;
        }


        /// <summary>
        /// Empty, so nothing is reset between tests.
        /// </summary>
        [SetUp]
        public void RunBeforeEachTest()
        {

        }

        [Test]
        public void EmployeeWithoutEmployeeNumberValidatesWithErrors()
        {
            var employee = new Employee();

            // Relies on a default-constructed Employee counting as having no employee number.
            Assert.IsTrue(new EmployeeValidator(_commonEntities).Validate(employee).Count(x => x.Description == "Ansattnummer mangler" && x.Type == ValidationResultType.Error) > 0);

        }

        [Test]
        public void EmployeeWithEmployeeNumberValidatesOk()
        {

            var employee = new Employee() { EmployeeNumber = 123 };
            var result = new EmployeeValidator(_commonEntities).Validate(employee);
            Assert.IsTrue(result.Count(x => x.Description == "Ansattnummer mangler" && x.Type == ValidationResultType.Error) == 0);
            // An Ok entry carries the same description as the Error entry, so tests find either
            // one by the same text.
            Assert.IsTrue(result.Count(x => x.Description == "Ansattnummer mangler" && x.Type == ValidationResultType.Ok) == 1);
        }

        [Test]
        public void EmployeeWithoutNameValidatesWithError()
        {
            var employee = new Employee();

            Assert.IsTrue(new EmployeeValidator(_commonEntities).Validate(employee).Count(x => x.Description == "Ansattnavn mangler" && x.Type == ValidationResultType.Error) > 0);

        }

        [Test]
        public void EmployeeWithNameValidatesOk()
        {

            // The validator reads the name through BusinessRelationInfo, not from Employee itself.
            var employee = new Employee() { BusinessRelationInfo = new BusinessRelation() { Name = "Ansattnavn" } };
            var result = new EmployeeValidator(_commonEntities).Validate(employee);
            Assert.IsTrue(result.Count(x => x.Description == "Ansattnavn mangler" && x.Type == ValidationResultType.Error) == 0);
            Assert.IsTrue(result.Count(x => x.Description == "Ansattnavn mangler" && x.Type == ValidationResultType.Ok) == 1);
        }

        /// <summary>
        /// The last case shares its first six digits with a valid case below, so the rule must
        /// check more than length and digits.
        /// </summary>
        [Test]
        [TestCase("12345")]
        [TestCase("!ureiotdf")]
        [TestCase("220164")]
        [TestCase("22016412345")]
        public void EmployeeWithInvalidSocialSecurityNumberValidatesWithError(string socialSecurityNumber)
        {
            var employee = new Employee() { SocialSecurityNumber = socialSecurityNumber };

            Assert.IsTrue(new EmployeeValidator(_commonEntities).Validate(employee).Count(x => x.Description == "Ugyldig fødselsnummer" && x.Type == ValidationResultType.Error) > 0);
        }


        [Test]
        [TestCase("22016447920")]
        [TestCase("31129956715")]
        [TestCase("18086045687")]
        [TestCase("17097427887")]
        [TestCase("10056945763")]
        [TestCase("24010085906")]
        [TestCase("10120492816")]
        [TestCase("30049936288")]
        [TestCase("23089990076")]
        public void EmployeeWithValidSocialSecurityNumberValidatesOk(string socialSecurityNumber)
        {
            // Other rules may fail here; only this rule's entries are counted.
            var employee = new Employee() { SocialSecurityNumber = socialSecurityNumber };
            var result = new EmployeeValidator(_commonEntities).Validate(employee);
            Assert.IsTrue(result.Count(x => x.Description == "Ugyldig fødselsnummer" && x.Type == ValidationResultType.Error) == 0);
            Assert.IsTrue(result.Count(x => x.Description == "Ugyldig fødselsnummer" && x.Type == ValidationResultType.Ok) == 1);
        }

    }
}
