/*
 * Data-driven NUnit tests for SocialSecurityNumberValidator. They run over one shared set of nine
 * eleven-digit numbers. Each number is checked three ways: the birth date it yields, the sex code
 * it yields, and that IsValid accepts it.
 */
using System;
using NUnit.Framework;

namespace Pelbenor.Platform.PayrollExport.Helpers
{
    [TestFixture]
    internal class SocialSecurityNumberTests
    {
        [SetUp]
        public void RunBeforeEachTest()
        {
        }

        /// <summary>
        /// Each case pairs a number with the year, month and day expected back. For instance,
        /// "31129956715" must give 31 December 1899 and "24010085906" must give 24 January 2000, so
        /// the expected years run from 1899 to 2004.
        /// </summary>
        [Test]
        [TestCase("22016447920", 1964, 1, 22)]
        [TestCase("31129956715", 1899, 12, 31)]
        [TestCase("18086045687", 1960, 8, 18)]
        [TestCase("17097427887", 1974, 9, 17)]
        [TestCase("10056945763", 1969, 5, 10)]
        [TestCase("24010085906", 2000, 1, 24)]
        [TestCase("10120492816", 2004, 12, 10)]
        [TestCase("30049936288", 1999, 4, 30)]
        [TestCase("23089990076", 1999, 8, 23)]
        public void ReturnCorrectBirthDateForValidNumbers(string socialSecurityNumber, int year, int month, int day)
        {
            var birthDate = SocialSecurityNumberValidator.GetBirthDate(socialSecurityNumber);

            // The result is compared against a DateTime built at midnight, so a returned value
            // carrying a time of day would fail the assertion.
            Assert.AreEqual(new DateTime(year, month, day), birthDate);
        }

        /// <summary>
        /// The same nine numbers are used here, and the expected code is compared as the string "1"
        /// or "2", not as a number.
        /// </summary>
        [Test]
        [TestCase("22016447920", "2")]
        [TestCase("31129956715", "2")]
        [TestCase("18086045687", "1")]
        [TestCase("17097427887", "1")]
        [TestCase("10056945763", "2")]
        [TestCase("24010085906", "2")]
        [TestCase("10120492816", "1")]
        [TestCase("30049936288", "1")]
        [TestCase("23089990076", "1")]
        public void ReturnsCorrectSexCodeForValidNumbers(string socialSecurityNumber, string sexCode)
        {
            var registeredSexCode = SocialSecurityNumberValidator.GetSexCode(socialSecurityNumber);

            Assert.AreEqual(sexCode, registeredSexCode);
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
        public void NumbersWithValidCheckDigitsValidatesOk(string socialSecurityNumber)
        {
            Assert.IsTrue(SocialSecurityNumberValidator.IsValid(socialSecurityNumber));
        }
    }
}
