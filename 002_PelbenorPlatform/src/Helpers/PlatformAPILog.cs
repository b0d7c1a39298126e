/*
 * Records platform API actions as rows in the PlatformAPILog table, with PlatformAPILogElement as
 * one row. The repository either inserts an element at once through Add(element), or buffers
 * entries built by the other Add overload until Save writes them in one call. The static
 * constructor registers the row mapping for the type. CheckDBTable creates the table and its
 * indexes when absent, so it belongs before the first insert.
 */
using System;
using System.Collections.Generic;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;

namespace Pelbenor.Platform.Helpers
{
	public class PlatformAPILogElement
	{
		public int ID { get; internal set; }

		public DateTime LogTime { get; set; }

		public string EntityName { get; set; }

		public string Action { get; set; }

		public string Message { get; set; }

		public int LocalID { get; set; }

		public string LocalStringID { get; set; }

		public int PlatformID { get; set; }

		public bool IsError { get; set; }

		/// <summary>
		/// Falls back to the string ID when LocalID is zero or negative: LocalID 0 with
		/// LocalStringID "A1" yields "A1", while LocalID 42 yields "42".
		/// </summary>
		public string LocalIDValue
		{
			get
			{
				if (LocalID <= 0)
				{
					return LocalStringID;
				}
				return LocalID.ToString();
			}
		}

		public List<TransformValidationResult> CurrentValidationResults { get; set; }
	}
	public class PlatformAPILogRepository
	{
		private DBTableMapper<PlatformAPILogElement> _mapper;

		private List<PlatformAPILogElement> _logElements;

		/// <summary>
		/// Runs once per type before first use. It passes ID, LocalIDValue and
		/// CurrentValidationResults to AutoBuildMapping, then gives ID a read-only mapping whose
		/// setter converts the column value with PELBENORConvert.ToInt.
		/// </summary>
		static PlatformAPILogRepository()
		{
			new DBTableMapper<PlatformAPILogElement>().AutoBuildMapping(autoPersistState: true, "ID", "LocalIDValue", "CurrentValidationResults").AddReadOnlyMapping("ID", delegate(PlatformAPILogElement e, object v)
			{
				e.ID = PELBENORConvert.ToInt(v);
			})
				.RegisterMappingForType();
		}

		public PlatformAPILogRepository()
		{
			_mapper = new DBTableMapper<PlatformAPILogElement>();
			_logElements = new List<PlatformAPILogElement>();
		}

		/// <summary>
		/// Writes straight to the table and leaves the buffer untouched.
		/// </summary>
		public void Add(PlatformAPILogElement element)
		{
			_mapper.InsertNew(element, "PlatformAPILog");
		}

		/// <summary>
		/// Only buffers the entry; nothing reaches the table until Save. A null localID or
		/// platformID becomes 0, which LocalIDValue then treats as no local ID.
		/// </summary>
		public PlatformAPILogElement Add(string entityName, string action, string message, bool isError, int? localID, string locaStringID, int? platformID)
		{
			PlatformAPILogElement le = new PlatformAPILogElement
			{
				LogTime = DateTime.Now,
				EntityName = entityName,
				Action = action,
				LocalID = (localID ?? 0),
				LocalStringID = locaStringID,
				PlatformID = (platformID ?? 0),
				IsError = isError,
				Message = message
			};
			_logElements.Add(le);
			return le;
		}

		public void Save()
		{
			if (_logElements.Count > 0)
			{
				_mapper.InsertNew(_logElements, "PlatformAPILog");
				// Clearing after the insert stops a second Save from writing the same rows again.
				_logElements.Clear();
			}
		}

		public static void CheckDBTable()
		{
			string createTableCMD = "IF NOT (EXISTS (SELECT * \r\n                                            FROM INFORMATION_SCHEMA.TABLES \r\n                                            WHERE TABLE_SCHEMA = 'dbo' \r\n                                            AND  TABLE_NAME = 'PlatformAPILog'))\r\n                        BEGIN\r\n\r\n                        create table PlatformAPILog(\r\n\t                                                ID int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n\t                                                EntityName varchar(50),\r\n                                                    Action varchar(20),\r\n                                                    Message varchar(MAX),\r\n\t                                                LocalID int,\r\n                                                    LocalStringID varchar(50),\r\n\t                                                PlatformID int, \r\n                                                    IsError smallint,\r\n\t                                                LogTime DateTime\r\n                                                )   \r\n\r\n                        CREATE INDEX ix_logLocalID on PlatformAPILog(LocalID)\r\n                        CREATE INDEX ix_logLocalStringID on PlatformAPILog(LocalStringID)\r\n                        CREATE INDEX ix_EntityName on PlatformAPILog(EntityName)\r\n                        END";
			// Throws with the connection's last error when the command fails, so callers stop
			// before inserting into a table that may not exist.
			if (!PelbenorContextSingleton.Get().ExecuteNonQueries(createTableCMD))
			{
				throw new Exception("Failed to check/create table PlatformAPILog. " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
			}
		}
	}
}
