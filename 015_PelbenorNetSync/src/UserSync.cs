/*
 * Takes per-user edit locks by inserting a row for a key and register into c..SyncUser. A failed
 * insert counts as the lock being held by someone else, and the holder's name and timestamp are
 * read back into ErrorMessage. Each lock this instance takes is kept in _myLocks until ReleaseSync
 * or Dispose deletes its row. A UserSync built with a parent treats any lock in the parent chain
 * as already held. Read-only users skip locking entirely.
 */
using System;
using System.Data;
using AdoWrapper;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Common.HelpLib;
using Pelbenor.BizFactory;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace Pelbenor.NetSync
{
  public class UserSync : IPelbenorUserSync
  {
    #region Properties

    /// <summary>
    /// Caches the answer of p_CanUserDeactivateSync; it is null until first asked.
    /// </summary>
    private bool? _userCanDeactivate;
    private bool disposedValue;

    /// <summary>
    /// The Readonly property reads appropriate propertyvalues in the sysdef table to determine if all locking-operations should be ignored (return true)
    /// This is done to avoid database errors (inserting/removing keys from syncuser) in readonly environments
    /// </summary>
    public bool IsReadonlyUser
    {
      get { return PelbenorContextSingleton.Get().GetUSProp<int>("readonly", 0) != 0; }
    }

    public string LockedByUserName { get; private set; }

    public string ErrorMessage { get; private set; }
    private string CurrentUserName
    {
      get { return PelbenorContextSingleton.Get().CurrentUserName; }
    }

    private string CurrentUserID
    {
      get { return PelbenorContextSingleton.Get().CurrentUserId; }
    }

    /// <summary>
    /// Holds the locks inserted by this instance, in the order they were taken. p_IsLocking is
    /// checked before each insert, so the same key and register pair is not added twice.
    /// </summary>
    private List<KeyValuePair<int, UserSyncRegister>> _myLocks = new List<KeyValuePair<int, UserSyncRegister>>();
    private UserSync _parentSync; 

    #endregion

    #region Constructors

    public UserSync()
    {
    }

    public UserSync(UserSync parent)
    {
      _parentSync = parent;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Failures are rethrown to the caller; SafeLockEntity instead returns false with ErrorMessage
    /// set.
    /// </summary>
    public bool LockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true)
    {
      return p_LockEntity(key, register, silent, autoReleaseCurrent, true);
    }

    public bool SafeLockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true)
    {
      return p_LockEntity(key, register, silent, autoReleaseCurrent, false);
    }

    public void ReleaseSync()
    {
      // Entries are taken from the front until the list is empty. A failed delete is only logged,
      // so its row stays in the table while the entry is still dropped here.
      while (_myLocks.Count > 0)
      {
        KeyValuePair<int, UserSyncRegister> lock_to_remove = _myLocks[0];
        string removeQ = string.Format("DELETE FROM c..SyncUser where fkey = {0} and register = '{1}'", lock_to_remove.Key, lock_to_remove.Value);
        if (!PelbenorContextSingleton.Get().ExecuteNonQueries(removeQ))
        {
          PELBENORHelper.LogException(new StackFrame(), new Exception(string.Format("Failed to remove key {0} in register {1} from syncuser table", lock_to_remove.Key, lock_to_remove.Value)));
        }
        _myLocks.RemoveAt(0);
      }
    }
    
    #endregion

    #region Private methods

    private bool p_LockEntity(int key, UserSyncRegister register, bool silent, bool autoReleaseCurrent, bool throwException)
    {
      if (IsReadonlyUser)
      {
        // The caller is told the lock succeeded, but nothing is inserted or recorded, so there is
        // nothing to release later.
        return true;
      }
      bool res = false;
      LockedByUserName = null;
      ErrorMessage = null;

      try
      {
        if (key <= 0)
        {
          throw new ArgumentException("Key-argument is missing");
        }
        // A lock already held by this instance or by a parent returns true without a new row. A
        // parent's lock is not copied into _myLocks, so releasing this instance leaves it in
        // place.
        if (p_IsLocking(key, register, true))
        {
          return true;
        }
        var ctx = PelbenorContextSingleton.Get();
        if (ctx.IsTransActive)
        {
          throw new Exception("Databasetransaksjon er aktiv. Lås kan ikke opprettes i transaksjon da tabellen vil bli låst for interaksjon");
        }
        string strRegister = register.ToString().ToLower();
        string lockNowQ = string.Format(
               @"INSERT INTO c..SyncUser (FKey, Register, UserId, UserName, Workstation, Stamp) 
                            values 
                            ({0}, '{1}', {2}, '{3}', 'n/a', GetDate())", key, strRegister, CurrentUserID, (CurrentUserName ?? "").Replace("'", "''"));
        // Any failed insert is treated as the entity being locked elsewhere.
        if (ctx.ExecuteNonQueries(lockNowQ))
        {
          //Remove any and all previous locks
          if (autoReleaseCurrent)
          {
            ReleaseSync();
          }
          _myLocks.Add(new KeyValuePair<int, UserSyncRegister>(key, register));
          res = true;
        }
        else
        {
          string checkLockQ = string.Format("SELECT username, stamp from c..SyncUser where FKey = {0} and Register = '{1}'", key, register);
          ctx.RunSqlQuery(checkLockQ, out DataTable dt);
          // p_SafeReadCell yields an empty string when no row is found, so the message then shows
          // no user name.
          LockedByUserName = p_SafeReadCell(dt, 0, 0);
          ErrorMessage = string.Format("{0} {1} er for øyeblikket låst av {2}. Redigeringslåsen ble opprettet {3}. Denne låsen vil bli fjernet automatisk, vennligst vent", strRegister.ToUpper(), key, LockedByUserName, p_SafeReadCell(dt, 0, 1));
          // A silent call, or a user without the right to remove locks, gets the exception with
          // false; declining the prompt gives true.
          if (silent || !p_CanUserDeactivateSync())
          {
            throw new NetSyncException(ErrorMessage, false);
          }
          if (MessageBox.Show(ErrorMessage + "\n\nØnsker du å åpne nettsynkronisering med mulighet til å fjerne denne låsen nå?", "Lås aktiv", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
          {
            p_ShowNetSyncDialog(key, register);
            // After the dialog the lock is retried once in silent mode, so a lock that is still
            // held throws instead of prompting again. This retry always releases this instance's
            // current locks.
            res = p_LockEntity(key, register, true, true, throwException);
          }
          else
          {
            throw new NetSyncException(ErrorMessage, true);
          }
        }
      }
      catch (Exception ex)
      {
        // The lock-holder message built above wins over the caught exception's text.
        // throwException then decides between rethrowing and returning false.
        if (string.IsNullOrEmpty(ErrorMessage))
        {
          ErrorMessage = ex.Message;
        }
        if (throwException)
        {
          throw;
        }
      }
      return res;
    }

    /// <summary>
    /// Returns an empty string for a null or empty table, a missing cell, or any error while
    /// reading.
    /// </summary>
    private string p_SafeReadCell(DataTable dt, int row, int col)
    {
      string val = "";
      try
      {
        if (!dt.IsNullOrEmpty())
        {
          val = dt.Rows[row][col].SafeToString();
        }
      }
      catch (Exception)
      { }
      return val;
    }

    private bool p_IsLocking(int key, UserSyncRegister register, bool includeParentLocks)
    {
      //Check if current context has this lock

      if (_myLocks.Any(kvp => kvp.Key == key && kvp.Value == register))
      {
        return true;
      }

      if (includeParentLocks)
      {
        // Walks from the direct parent up to the root of the chain.
        for (UserSync runSync = _parentSync; runSync != null; runSync = runSync._parentSync)
        {
          if (runSync._myLocks.Any(kvp => kvp.Key == key && kvp.Value == register))
          {
            return true;
          }
        }
      }
      return false;
    }

    private void p_ShowNetSyncDialog(int key, UserSyncRegister register)
    {
      object netSync = null;
      object res = null;
      try
      {
        ActivexHelper ao = new ActivexHelper();
        // The COM object is created late-bound and released in finally even when a call fails.
        ao.CreateObject("uNettSynclib.uNettSync", ref netSync);
        ao.SetRefProperty(netSync, "us", PelbenorContextSingleton.Get().GetV3Context());
        ao.CallFunction(netSync, "ActivateEx", ref res, register.ToString().ToLower(), key);
      }
      finally
      {
        if (netSync != null)
        {
          System.Runtime.InteropServices.Marshal.ReleaseComObject(netSync);
        }
      }
    }

    private bool p_CanUserDeactivateSync()
    {
      // The value is computed once per instance. It finds the filLoggview row in the identifikator
      // column of the meny_faktura layout and reads its disabled column. A value of 0 means
      // removal is allowed, so disabled = 1 gives false. An unparsable value falls back to the 0
      // passed as default.
      if (!_userCanDeactivate.HasValue)
      {
        object stdlib = null;
        object layout = null;
        try
        {
          ActivexHelper ao = new ActivexHelper();
          ao.GetProperty(PelbenorContextSingleton.Get().GetV3Context(), "stdlib", ref stdlib);
          ao.CallFunction(stdlib, "getlayout", ref layout, "meny_faktura", "latmenu");
          CText ctext = new CText(layout.SafeToString());
          int col = ctext.FindColumn("identifikator", 1, 1);
          int row = ctext.FindRow("filLoggview", 1, col);
          int discolumn = ctext.FindColumn("disabled", 1, 1);
          int disVal = PELBENORConvert.ToInt(ctext.TextArray(discolumn, row), 0);
          _userCanDeactivate = disVal == 0;
        }
        finally
        {
          if (stdlib != null)
          {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(stdlib);
          }
        }
      }
      return _userCanDeactivate.Value;
    }

    #endregion

    #region IDisposable Support
    /// <summary>
    /// disposedValue ensures locks are released only once; a second Dispose call does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          ReleaseSync();
        }

        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }
    #endregion
  }
}
