/*
 * Resolves payroll import errors by acting on the error's FixItObject: a missing dimension is
 * created through a COM component, and a missing account is either created through another COM
 * component or mapped to an existing account picked in a search dialog. Account mappings live in
 * the table c..TransImportAccoutMap, which is created on first use before a row is inserted or
 * updated; rows can also be deleted by id. Each COM object is released in a finally block.
 * Failures are logged and rethrown, except PayRollProblemSolveException, which passes through
 * unlogged.
 */
using System;
using System.Windows.Forms;

using Pelbenor.Platform.Models.Statistics;
using Pelbenor.Common.Settings;
using Pelbenor.Common.HelpLib;
using Pelbenor.BizFactory;


namespace Pelbenor.Platform.PayRollImport.UI
{
  public class PayrollImportProblemSolver
  {
      

      /// <summary>
      /// Returns true when the import should stop. A fix only clears that flag when its COM call
      /// reports success. A mapped account and an unrecognised FixItObject type both leave it true.
      /// A null FixItObject throws from GetType, and that exception is logged and rethrown.
      /// </summary>
      public bool ExecuteFix(PayRollErrors2 payRollErrors, bool UseMapping = false)
      {
          // Holds whichever COM object a branch creates, so the finally block can release it.
          dynamic StdPlatform_Impl = null;
          try
          {
              // Defaults to true that import should be stopped
              bool stopImportProcess = true;

              // Fix un-registered department
              if (payRollErrors.FixItObject.GetType() == typeof(PelbenorDim2))
              {
                  PelbenorDim2 tmpDim = (PelbenorDim2)payRollErrors.FixItObject;
                  StdPlatform_Impl = COMFactory.CreateObjectAndSetUs("uf_DimViewerLib.uf_DimViewer");

                  // Success is a return value of 0, which lets the import continue.
                  if (StdPlatform_Impl.MakeNewDimension(tmpDim.DimType, 0, tmpDim.DimTall, tmpDim.DimName, "Opprettet fra Alridor", 0, 0, true) == 0)
                  {
                      stopImportProcess = false;
                  }
              }

              // Fix un-registered account
              MissingAccountInfo accountToMap = (payRollErrors.FixItObject as MissingAccountInfo);
              if (accountToMap != null)
              {
                  if (UseMapping)
                  {
                      MapAccount(accountToMap, 0);
                  }
                  else
                  {
                      // Create account in database (as mapping is not supposed to be used)
                      StdPlatform_Impl = COMFactory.CreateObjectAndSetUs("uKontoLib.uKonto");
                      // A false result from AccountExistsAndSave is what clears the stop flag
                      // here.
                      if (!StdPlatform_Impl.AccountExistsAndSave(accountToMap.AccountNumber, accountToMap.AccountName))
                      {
                          stopImportProcess = false;
                      }
                  }
              }
              return stopImportProcess;
          }
          catch (PayRollProblemSolveException)
          {
              throw;
          }
          catch (Exception ex)
          {
              PELBENORHelper.LogException(ex);
              throw;
          }
          finally
          {
              // IsComObject guards ReleaseComObject, which only accepts runtime-callable wrappers.
              if (StdPlatform_Impl != null && System.Runtime.InteropServices.Marshal.IsComObject(StdPlatform_Impl))
                  System.Runtime.InteropServices.Marshal.ReleaseComObject(StdPlatform_Impl);
          }

      }

      /// <summary>
      /// Lets the user pick an existing account in a search dialog seeded with the trimmed account
      /// name. The chosen id is then stored against the missing account's number and name. A
      /// mappedID of 0 inserts a new mapping row, and any other value updates that row.
      /// </summary>
      public void MapAccount(MissingAccountInfo account, int mappedID = 0)
      {
          dynamic StdPlatform_Impl = null;

          try
          {

              // Prepare search
              StdPlatform_Impl = COMFactory.CreateObjectAndSetUs("uAccSearchLib.uAccSearch");
              StdPlatform_Impl.SuggestedRegister = 1;
              // Search
              string search_result = ""; // ID which account user selected
              // The returned value is read only when Show reports true. Otherwise it stays empty
              // and the exception below is raised.
              if (StdPlatform_Impl.Show("",account.AccountName.Trim(), true)) 
              {
                  search_result = StdPlatform_Impl.m_returnedvalue();
              }

              if (string.IsNullOrWhiteSpace(search_result))
              {
                  throw new PayRollProblemSolveException("Fant ikke konto som matcher \"" + account.AccountName.Trim() + "\"");
              }

              // int.Parse throws FormatException if the returned value is not an integer. That
              // exception falls to the logging catch.
              p_UpdateAccountMap(int.Parse(search_result),account.AccountNumber, account.AccountName, mappedID);

          }
          catch (PayRollProblemSolveException)
          {
              throw;
          }
          catch (Exception ex)
          {
              PELBENORHelper.LogException(ex);
              throw;
          }
          finally
          {
              if (StdPlatform_Impl != null && System.Runtime.InteropServices.Marshal.IsComObject(StdPlatform_Impl))
                  System.Runtime.InteropServices.Marshal.ReleaseComObject(StdPlatform_Impl);
          }
      }

      /// <summary>
      /// Creates the mapping table if needed, then writes one row. Every failure is rewrapped as a
      /// plain Exception prefixed with this method's name, so MapAccount logs it as a general
      /// error.
      /// </summary>
      private void p_UpdateAccountMap(int orgAccount, int? mapAccount, string mappedAccName, int mappadID = 0)
      {
          try
          {
              // 1) Check if  mapped account table exist
              if (p_existMappadTable() == false)
              {
                  if (p_CreateAccountMapTable() == false)
                  { // in case create table not working 
                      // The connection's last error text becomes the exception message.
                      throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon());
                  }
              }

              // 2) Update if account exist or create 
              string sql = "";
              if (mappadID == 0)
              {
                  // Single quotes in the name are doubled for the SQL literal, so A'B is written
                  // as A''B. LastEdit uses yyyyMMdd with invariant culture so the text does not
                  // depend on the machine's locale.
                  sql = string.Format("INSERT INTO c..TransImportAccoutMap(OrgAccount,MapAccount,MapAccountName,LastEdit) VALUES({0},{1},'{2}','{3}')",
                                        orgAccount, mapAccount, mappedAccName?.Replace("'", "''"), DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
              }
              else
              {
                  sql = string.Format("UPDATE c..TransImportAccoutMap SET OrgAccount={0}, LastEdit='{1}'",
                                         orgAccount, DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
                  // The WHERE clause limits the update to the row whose id was given.
                  sql += string.Format(" WHERE id = {0}", mappadID);
              }


              // Save changes
              if (PelbenorContextSingleton.Get().ExecuteNonQueries(sql) == false)
              {
                  throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon());
              }
          }

          catch (Exception ex)
          {
              throw new Exception("p_UpdateAccountMap: " + ex.Message);
          }

      }



      /// <summary>
      /// Delete map account.
      /// </summary>
      public void DeleteMapAccount(PlatformSession session, int mappedID)
      {
          try
          {
              string sql = "";
              if (mappedID != 0)
              {
                  // A nonzero mappedID removes that single mapping row by its id.
                  sql = string.Format("DELETE c..TransImportAccoutMap WHERE id = {0}", mappedID);
              }
      
              // Save changes
              if (PelbenorContextSingleton.Get().ExecuteNonQueries(sql) == false)
              {
                  throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon() );
              }
          }

          catch (Exception ex)
          {
              throw new Exception("DeleteMapAccount: " + ex.Message);
          }
      
      }

      /// <summary>
      /// Runs a guarded CREATE TABLE with an identity primary key. It returns ExecuteNonQueries'
      /// success flag, which the caller checks.
      /// </summary>
      private bool p_CreateAccountMapTable()
      {
          try
          {
              // Save changes
              string sql = "IF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'c..TransImportAccoutMap' and xtype = 'U')" +
              "CREATE TABLE c..TransImportAccoutMap(ID INT IDENTITY(1,1) PRIMARY KEY, OrgAccount INT not null, MapAccount INT not null, MapAccountName VARCHAR(100), LastEdit DATE)";

              return PelbenorContextSingleton.Get().ExecuteNonQueries(sql);
          }
          catch (Exception exc)
          {
              throw new Exception("p_CreateAccountMapTable: " + exc.Message);
          }
      }

      private bool p_existMappadTable()
      {
          try
          {
              string sql = "SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'TransImportAccoutMap'";
              
              string result = PelbenorContextSingleton.Get().RunSingleResultSqlQuery(sql,"");
              // Both a null result and a count of "0" mean the table is absent. Any other count
              // means it exists.
              if (result != null && result != "0")
              {
                  return true;
              }
              return false;

          }
          catch (Exception exc)
          {
              throw new Exception("p_existMappadTable: " + exc.Message);
          }
      }



  }


 }
