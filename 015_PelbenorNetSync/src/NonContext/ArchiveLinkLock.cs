/*
 * Finds or creates the archive code shared by every link that has a given foreign key and link
 * type, holding a sync lock from SyncLockBase while it does so. The constructor decides between
 * reusing an existing code and drawing a new one from a number series. After that, callers queue
 * link changes with AddLink and RemoveLink, and CommitChanges writes them. Nothing reaches the
 * database until CommitChanges runs.
 */
using System;
using Pelbenor.NumberSeries;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.NetSync.NonContext
{
  public class ArchiveLinkLock : SyncLockBase
  {
    List<ArchiveLink> _acLinkList;
    List<ArchiveLink> _linksToRemove;
    ArchiveLinkRepository _acLinkRepo;
    PelbenorNumberseries _serie;
    NumberSeriesRepository _serieRepo;
    int _archiveCode;

    public ArchiveLinkLock(IPelbenorDBConnection con, LinkType linkType, int foreignKey, string useSeriesIfNew, string userName, int userID)
    {
      _acLinkRepo = new ArchiveLinkRepository(con);
      _acLinkList = _acLinkRepo.GetAllByForeignKey(foreignKey, linkType);
      _linksToRemove = new List<ArchiveLink>();
      // When the caller's connection is inside a transaction, _con gets a separate connection; the
      // repositories still use con.
      _con = con.IsTransActive ? con.CreateNewConnection() : con;
      if (_acLinkList.IsNullOrEmplty())
      {
        StartLocking((int)SyncLockType.LOCK_ARKIVKODESERIE, "arkivkode nummerserie", userID, userName);
        // The links are read again after the series lock is taken. If another session created
        // links in the meantime, their code is reused instead of drawing a second number.
        _acLinkList = _acLinkRepo.GetAllByForeignKey(foreignKey, linkType);
        if (!_acLinkList.IsNullOrEmplty())
        {
          _archiveCode = _acLinkList.First().ArchiveCode;
          return;
        }
        _acLinkList = new List<ArchiveLink>();
        _serieRepo = new NumberSeriesRepository(con);
        _serie = _serieRepo.Get(useSeriesIfNew);
        // Post-increment returns the current value and then advances the series. For example, with
        // Next = 500 the code becomes 500 and Next becomes 501, but the series is stored only by
        // CommitChanges.
        _archiveCode = _serie.Next++;
        _acLinkList.Add(new ArchiveLink(linkType, foreignKey, _archiveCode, null));
      }
      else
      {
        StartLocking((int)SyncLockType.LOCK_ARKIVKODE, "arkivkode nummerserie", userID, userName);
        _archiveCode = _acLinkList.First().ArchiveCode;
      }
    }

    public void RemoveLink(int foreignKey, LinkType linkType)
    {
      // The loop runs backwards, so RemoveAt never shifts an entry that has not been checked yet.
      // Each removed link is queued in _linksToRemove for deletion.
      for (int n = _acLinkList.Count - 1; n >= 0; n--)
      {
        ArchiveLink currLink = _acLinkList[n];
        if (currLink.ForeignKey == foreignKey && currLink.Type == linkType)
        {
          _linksToRemove.Add(currLink);
          _acLinkList.RemoveAt(n);
        }
      }
    }

    public void AddLink(int foregnKey, LinkType type, int? year = null)
    {
      // A code of zero or below means none was found or drawn, so a link would carry no usable
      // code.
      if (_archiveCode <= 0)
      {
        throw new Exception("Archivecode not set. Can not add new link");
      }
      _acLinkList.Add(new ArchiveLink(type, foregnKey, _archiveCode, year));
    }

    public void CommitChanges()
    {
      // _serie is set only when the constructor drew a new code, so this branch saves the advanced
      // series number.
      if (_serie != null)
      {
        _serieRepo.Save(_serie);
      }
      else if (!_linksToRemove.IsNullOrEmplty())
      {
        _acLinkRepo.Delete(_linksToRemove);
      }
      _acLinkRepo.SaveNew(_acLinkList);
    }

  }
}
