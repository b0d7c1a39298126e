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
