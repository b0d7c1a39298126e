/*
 * Declares the lock contract that UserSync implements, together with the numeric lock ids and
 * register names that the lock code stores and compares.
 */
using System;

namespace Pelbenor.NetSync
{
  public interface IPelbenorUserSync: IDisposable
  {
    bool LockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true);
    bool SafeLockEntity(int key, UserSyncRegister register, bool silent = true, bool autoReleaseCurrent = true);
    void ReleaseSync();
  }

  /// <summary>
  /// Members without an explicit value take the previous value plus one. For example,
  /// LOCK_REGN_KONTO is 2 and LOCK_ARKIVKODE is 151. ArchiveLinkLock casts these values to int as
  /// lock ids.
  /// </summary>
  public enum SyncLockType
  {
    LOCK_REGN_TRANS = 1,
    LOCK_REGN_KONTO,
    LOCK_NAME,
    LOCK_FAKT,
    LOCK_FAKT_ORDRE,
    LOCK_FAKT_TILBUD,
    LOCK_FAKT_ABONENT,
    LOCK_DEBITOR,
    LOCK_KREDITOR,
    LOCK_DIMENSJON,
    LOCK_PURRING,
    LOCK_DOKUMENT,
    LOCK_HOVEDTILDELING = 101,
    LOCK_ARKIVKODESERIE = 150,
    LOCK_ARKIVKODE,
    LOCK_TRACKINGID_ORDRE = 160,
    LOCK_TRACKINGID_TILBUD,
    LOCK_ACTIVE_FAKT_ORDRE_SAVE = 10001,
    LOCK_ACTIVE_STORAGE_COUNT = 10002,
    LOCK_WEBSHOP_UPLOAD_ARTICLES = 10101,
    LOCK_WEBSHOP_UPLOAD_DISCOUNTS,
    LOCK_DOKUMENT2 = 30040,

    LOCK_OTHER = 99
  }

  /// <summary>
  /// UserSync writes these member names as text into the SyncUser register column, so renaming a
  /// member changes which stored rows match.
  /// </summary>
  public enum UserSyncRegister
  {
    Fakturamottak = 1,
    Bestilling = 2,
    Tilbud = 3,
    Ordre = 4,
    Pelbenor24DocumentUpload = 90
  }
}
