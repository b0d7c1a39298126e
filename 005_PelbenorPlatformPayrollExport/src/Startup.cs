/*
 * Starts the payroll transfer wizard. Start first makes sure the Dimensjonstype table has its
 * PlatformTypeNumber column. It then loads the platform settings, applies them to the
 * configuration and opens a session. After that it builds six wizard pages and shows the wizard,
 * attached to a host window when a handle is given. Each page receives a builder delegate, and
 * each builder creates its own CommonEntities from the configuration's session, so pages do not
 * share an entity instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Pelbenor.BizFactory;
using Pelbenor.WizardHelper;

namespace Pelbenor.Platform.PayrollExport {
    public class Startup {
        const int GWL_HWNDPARENT = -8;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int SetWindowLong(IntPtr childHandle, int nIndex, IntPtr parentHandle);

        /// <summary>
        /// Stores the handle given to Start. Only a positive value leads to a parent window.
        /// </summary>
        private int _parentHwnd;
        object _us;

        /// <summary>
        /// The setter only stores the value in _us; this class has no getter for it.
        /// </summary>
        public object US {
            set { _us = value; }
        }

        public Startup() {}

        /// <summary>
        /// The default parentHwnd of 0 shows the wizard without a parent window.
        /// </summary>
        public void Start(int parentHwnd = 0) {
            _parentHwnd = parentHwnd;
            IWin32Window parent = null;

            // This runs before any page is built, so the column is in place before a page
            // constructs a DimensionMapper.
            makeSureDimTypeMatchingColumnExists();

            var platformSettings = PlatformSettings.Load();

            var platformConfiguration = PlatformConfiguration.Initialize();
            // The settings are applied before GetSession is called, so the session is opened with
            // the loaded settings.
            platformConfiguration.UpdateSettings(platformSettings);
            platformConfiguration.GetSession();

            IWizardView view = new DefaultWizardForm("Veileder for overføring av V3 lønnsdata til Alridor lønn", 1560, 750);

            // The page order here is the order of the wizard chapters: employees, employments and
            // wage types first, then the fixed, historic and vacation pay transactions. Each page
            // gets a lambda, not a built form, and each title appends the company name read from
            // the configuration.
            var chapters = new IPage[] {
                new DefaultPage( "EmployeeImport", "Overføring av ansatteopplysninger til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildEmployeeForm(platformConfiguration) ),
                new DefaultPage( "EmploymentImport", "Overføring av stillingsdata til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildEmploymentForm( platformConfiguration) ),
                new DefaultPage( "WageTypesMatching", "Matching av lønnsarter til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildWageTypeForm(platformConfiguration) ),
                new DefaultPage( "SalaryTransactionForm", "Overføring av faste lønnsposter til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildSalaryTransactionForm( platformConfiguration)),
                new DefaultPage("HistoricTransactionForm", "Overføring av historiske lønnsposter til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildHistoricTransactionForm(platformConfiguration)),
                new DefaultPage("VacationPayForm", "Overføring av feriepengegrunnlag til Alridor selskapet " + platformConfiguration.GetCompanyName(), () => buildVacationPayForm(platformConfiguration))
            };

            if(_parentHwnd > 0) {
                // The integer handle is wrapped in a COMWindow so it can act as the IWin32Window
                // owner passed to Show.
                parent = new COMWindow(parentHwnd);
            }

            new Wizard(view, chapters, FlowLabels.Defaults ).Show(parent);
        }

        /// <summary>
        /// The same session is shared by the bank account validator and the CommonEntities, so both
        /// read through one connection object.
        /// </summary>
        private EmployeeForm buildEmployeeForm(PlatformConfiguration configuration) {
            var session = configuration.GetSession();
            var commonEntities = new CommonEntities(session);

            return new EmployeeForm(
                new EmployeeMapper(
                    configuration,
                    commonEntities, 
                    new BankAccountValidator(session),
                    new EmployeeValidator(commonEntities)));
        }

        private EmploymentForm buildEmploymentForm(PlatformConfiguration configuration) {

            var commonEntities = new CommonEntities(configuration.GetSession());

            return new EmploymentForm(
                new EmploymentMapper(
                    configuration,
                    commonEntities,
                    new EmploymentValidator(commonEntities),
                    new DimensionMapper()));
        }

        private WageTypeForm buildWageTypeForm(PlatformConfiguration configuration) {
            var commonEntities = new CommonEntities(configuration.GetSession());

            return new WageTypeForm(
                new WageTypeMapper(
                    configuration,
                    commonEntities,
                    new WageTypeValidator(commonEntities)
                    ));
        }

        private IPageContent buildSalaryTransactionForm(PlatformConfiguration configuration) {
            var commonEntities = new CommonEntities(configuration.GetSession());

            return new SalaryTransactionForm(
                new SalaryTransactionMapper(
                    configuration,
                    commonEntities,
                    new SalaryTransactionValidator(commonEntities),
                    new DimensionMapper()
                    ));
        }

        private IPageContent buildHistoricTransactionForm(PlatformConfiguration configuration) {
            var commonEntities = new CommonEntities(configuration.GetSession());

            return new HistoricTransactionForm(
                new HistoricTransactionMapper(
                    configuration,
                    commonEntities,
                    new HistoricTransactionValidator(commonEntities),
                    new DimensionMapper()
                    ));
        }

        private IPageContent buildVacationPayForm(PlatformConfiguration configuration) {
            var commonEntities = new CommonEntities(configuration.GetSession());


            // This is the only page builder that also gets the V3 context from the context
            // singleton.
            return new VacationPayForm(
                new VacationPayMapper(
                    PelbenorContextSingleton.Get().GetV3Context(),
                    configuration,
                    commonEntities,
                    new VacationPayValidator(commonEntities)));
        }

        /// <summary>
        /// Hvis vi kjører automatisk oppdatering av dimensjonen fra 2021 til 2022 til 2023,
        /// så er det ikke sikkert at kolonnen PlatformTypeNumber er oppdert i tabellen Dimensjonstype. 
        /// Derfor legges kolonnen til her hvis den mangler.
        /// </summary>
        private static void makeSureDimTypeMatchingColumnExists() {
            // The query result is compared with 0. A nonzero column length counts as present and
            // skips the ALTER, so once the column has been added, later starts change nothing.
            bool isNotThere =
                PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("select top 1 COL_LENGTH('y..Dimensjonstype', 'PlatformTypeNumber') from sys.columns", 0) == 0;

            if(isNotThere) {
                PelbenorContextSingleton.Get().ExecuteNonQueries("alter table y..Dimensjonstype add PlatformTypeNumber int");
            }
        }
    }
}
