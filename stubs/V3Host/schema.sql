-- The V3 host tables that the add-ons read and write (stand-in databases; no rows). The prefixes are
-- the add-ons own: a (uniadmin), m (utool), c (the client), y (the client year).
CREATE TABLE IF NOT EXISTS a..Client (ClientNumber INTEGER PRIMARY KEY, Name TEXT, WebCompanyKey TEXT);
CREATE TABLE IF NOT EXISTS a..OnlineSyncClients (id INTEGER PRIMARY KEY AUTOINCREMENT, ClientNumber INTEGER, ClientYear INTEGER, ApiKey TEXT, License TEXT, CS TEXT, Prefix TEXT, ServiceModel INTEGER, Autosync INTEGER, LastSync DATETIME, WebName TEXT);
CREATE TABLE IF NOT EXISTS a..PelbenorSettings (Section TEXT COLLATE NOCASE, SettingKey TEXT COLLATE NOCASE, UserId INTEGER, TextData TEXT);
CREATE TABLE IF NOT EXISTS c..PelbenorSettings (Section TEXT COLLATE NOCASE, SettingKey TEXT COLLATE NOCASE, UserId INTEGER, TextData TEXT);
-- 007 automation: the task log, the import settings, and the tables of the host components the tasks use.
CREATE TABLE IF NOT EXISTS c..AutomationLog (ID INTEGER PRIMARY KEY AUTOINCREMENT, TaskKey TEXT, Date DATETIME, LogType INTEGER, Message TEXT, ItemID INTEGER, Source TEXT, UserName TEXT);
CREATE TABLE IF NOT EXISTS c..ImportFTPSettings (ID INTEGER PRIMARY KEY AUTOINCREMENT, Description TEXT, Address TEXT, Port INTEGER, UserName TEXT, Password TEXT, RemoteFolder TEXT, LocalPath TEXT, IsActive INTEGER);
CREATE TABLE IF NOT EXISTS c..ClientImportSettings (LocalFolder TEXT);
CREATE TABLE IF NOT EXISTS c..valuta_dag (vDato DATETIME, Valuta TEXT, Kurs NUMERIC);
CREATE TABLE IF NOT EXISTS c..e2bClientSenderSettings (AccessPointSetting INTEGER);
CREATE TABLE IF NOT EXISTS c..e2bOutgoingFiles (ID INTEGER PRIMARY KEY AUTOINCREMENT, FileName TEXT, Status TEXT, StatusDate DATETIME);
CREATE TABLE IF NOT EXISTS a..PublicFiles (name TEXT, location TEXT);
CREATE TABLE IF NOT EXISTS y..Kundefaktura (Fakturanr INTEGER, Kundenr INTEGER, Forfall DATETIME, Restbelop NUMERIC, Purrestopp INTEGER DEFAULT 0, Purringer INTEGER DEFAULT 0, SistPurret DATETIME);
CREATE TABLE IF NOT EXISTS y..Purrejobb (ID INTEGER PRIMARY KEY AUTOINCREMENT, Dato DATETIME, Status INTEGER, Fakturaer TEXT);
CREATE TABLE IF NOT EXISTS y..Purrerente (JobbID INTEGER, Fakturanr TEXT, Rente NUMERIC, RenterTilDato TEXT, Kundenr TEXT);
-- 013 AGA figures: the payroll tables it reads (columns of 013; 005/011 read Status, AgaRounded, EmpNo, StartDate, EndDate, ReportingOrgNo, AgaNoRounding too).
CREATE TABLE IF NOT EXISTS y..LN_Aga (ID INTEGER PRIMARY KEY AUTOINCREMENT, BatchID INTEGER, OrgNo TEXT, TaxRegion INTEGER, AgaYear INTEGER, Rate NUMERIC, Rate2 NUMERIC, SpecialRate NUMERIC, BaseValue NUMERIC, BaseValue2 NUMERIC, BaseRefund NUMERIC, BasePension NUMERIC, AmbulantMunicipalNo TEXT);
CREATE TABLE IF NOT EXISTS y..LN_TransBatch (ID INTEGER PRIMARY KEY, DatePay DATETIME, FinanceTax NUMERIC, Status INTEGER, AgaRounded INTEGER);
CREATE TABLE IF NOT EXISTS y..LN_Trans (ID INTEGER PRIMARY KEY AUTOINCREMENT, BatchID INTEGER, EmpNo INTEGER, EmploymentID INTEGER, TransType TEXT, Total NUMERIC);
CREATE TABLE IF NOT EXISTS y..LN_TransType (ID TEXT PRIMARY KEY, EDAGGF_Code TEXT, SkAvgRegel INTEGER, Grl_Aga INTEGER);
CREATE TABLE IF NOT EXISTS y..LN_GFDirective (GFCode TEXT COLLATE NOCASE, EDAGType TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS y..LN_EmployeeDetails (ID INTEGER PRIMARY KEY, EmpNo INTEGER, OrgNo TEXT);
CREATE TABLE IF NOT EXISTS c..LN_Employment (ID INTEGER PRIMARY KEY, EmpNo INTEGER, OrgNo TEXT, StartDate DATETIME, EndDate DATETIME);
CREATE TABLE IF NOT EXISTS c..LN_Localization (ID INTEGER PRIMARY KEY, OrgNo TEXT, MunicipalNo TEXT);
CREATE TABLE IF NOT EXISTS y..LN_System (Office_Municipal_Number TEXT, ReportingOrgNo TEXT, AgaNoRounding INTEGER);
CREATE TABLE IF NOT EXISTS y..Bedrift (Navn TEXT, PostNr TEXT);
CREATE TABLE IF NOT EXISTS m..Kommune (KommuneNr TEXT, KommuneNavn TEXT);
CREATE TABLE IF NOT EXISTS m..Postnummer (Postnummer TEXT, KommuneNr TEXT);
-- 015/016: edit locks, number series, archive links, and the tables whose highest numbers SeriesValiation reads.
CREATE TABLE IF NOT EXISTS c..SyncUser (FKey INTEGER, Register TEXT COLLATE NOCASE, UserId INTEGER, UserName TEXT, Workstation TEXT, Stamp DATETIME, PRIMARY KEY (FKey, Register));
CREATE TABLE IF NOT EXISTS c..NrSerie (ID INTEGER PRIMARY KEY, Navn TEXT COLLATE NOCASE, Beskrivelse TEXT, Neste INTEGER, Start INTEGER, GruppeID INTEGER, RegisterID INTEGER, OppgaveID INTEGER, StandardSerie INTEGER, Laveste INTEGER, Hoyeste INTEGER);
CREATE TABLE IF NOT EXISTS c..ArchiveCodeLink (ID INTEGER PRIMARY KEY, Type INTEGER, ForeignKey INTEGER, ArchiveCode INTEGER, ClientYear INTEGER);
CREATE TABLE IF NOT EXISTS c..PostPost (PPRef INTEGER);
CREATE TABLE IF NOT EXISTS c..Leveringslinje (PickID INTEGER);
CREATE TABLE IF NOT EXISTS c..VareReservasjon (PlukkID INTEGER);
CREATE TABLE IF NOT EXISTS c..VARELNFAKT (PlukkID INTEGER);
CREATE TABLE IF NOT EXISTS c..VARELNORDRE (PlukkID INTEGER);
CREATE TABLE IF NOT EXISTS c..VARELNINNKJOP (PlukkID INTEGER);
CREATE TABLE IF NOT EXISTS c..External_InvoiceChangesLog (CommitSessionID INTEGER);
-- Host components pelbenorSyncLib.pelbenorSync (one row per active net-sync lock) and pelbenorSyncLib.uInsertLock (one row per table locked for insert).
CREATE TABLE IF NOT EXISTS c..NettSync (ID INTEGER PRIMARY KEY AUTOINCREMENT, LockType INTEGER, LockKey TEXT, Description TEXT, UserName TEXT, Stamp DATETIME);
CREATE TABLE IF NOT EXISTS c..InsertLock (TableName TEXT COLLATE NOCASE PRIMARY KEY, UserName TEXT, Stamp DATETIME);
-- 010 blobs: documents, reports and report templates.
CREATE TABLE IF NOT EXISTS c..Dok (ID INTEGER PRIMARY KEY, BinData BLOB);
CREATE TABLE IF NOT EXISTS a..Rep_Report (ID INTEGER PRIMARY KEY, FileBlob BLOB);
CREATE TABLE IF NOT EXISTS c..Rep_Report_Local (ID INTEGER PRIMARY KEY, FileBlob BLOB);
CREATE TABLE IF NOT EXISTS c..ReportTemplate (ID INTEGER PRIMARY KEY, image BLOB);
