/*
 * Builds journal lines field by field in an in-memory text grid whose layout comes from a COM
 * library, then posts them to the ledger through a second COM object. The constructor loads the
 * layout once and locates its name column. AddLineValue and its typed wrappers look up each field
 * in that column and write into the current line, AddLine moves to the next line, and
 * ExecuteToLedger sends the grid and layout together with a number series. Clear empties the grid
 * so the same instance can build another entry. Dispose releases the ledger object, which is
 * created lazily and then reused across calls.
 */
using System;
using System.Runtime.InteropServices;
using Pelbenor.Common.CTextInterop;
using Pelbenor.BizFactory;
using AdoWrapper;
using Pelbenor.BizFactory.Context;
using System.Security;
using System.Security.Permissions;

namespace Pelbenor.Platform.Accounting
{
    public class V3JournalHelper : IDisposable
    {
        private CText _layout;
        private CText _transData;
        private bool _isDisposed = false;
        private dynamic _v3LedgerLib;
        private int _currentLine;
        private int _ciName;
        private int _ciDbField;

        public V3JournalHelper()
        {

            dynamic accountingStd = null;
            try
            {
                accountingStd = CreateObject("UF_StdLib.UF_Std");
                accountingStd.us = PelbenorContextSingleton.Get().GetV3Context();

                _transData = new CText();
                _layout = new CText();

                _layout.TextData = accountingStd.getlayout("Bilagsreg", "latData");
                // These column indexes are reused by every later lookup; _ciName is the column
                // AddLineValue searches for field names.
                _ciName = _layout.FindColumn("name", 1, 1);
                _ciDbField = _layout.FindColumn("db field", 1, 1);
            }
            finally
            {
                // The standard library object is needed only to fetch the layout, so it is
                // released here even if a call above throws.
                if (accountingStd != null && Marshal.IsComObject(accountingStd))
                    Marshal.ReleaseComObject(accountingStd);
            }
        }

        public void AddLine()
        {
            _currentLine++;
        }

        public void AddLineBoolValue(string v3FieldName, bool value)
        {
            // The grid receives -1 for true and 0 for false.
            AddLineValue(v3FieldName, value ? "-1" : "0");
        }

        public void AddLineDecimalValue(string v3FieldName, decimal value)
        {
            // ToString uses the current culture, then any dot becomes a comma. For example, 12.5
            // formats as "12.5" under a dot-decimal culture and is written as "12,5".
            AddLineValue(v3FieldName, value.ToString().Replace(".", ","));
        }

        public void AddLineIntValue(string v3FieldName, int value)
        {
            AddLineValue(v3FieldName, value.ToString());
        }

        public void AddLineDateValue(string v3FieldName, DateTime? date)
        {
            // A null date writes nothing and leaves any earlier value in that cell in place.
            if (!date.HasValue)
                return;

            // In this custom format "/" is replaced by the current culture's date separator.
            AddLineValue(v3FieldName, date.Value.ToString("dd/MM/yyyy HH:mm:ss"));
        }

        public void AddLineValue(string v3FieldName, string value)
        {
            if (string.IsNullOrWhiteSpace(v3FieldName))
                throw new ArgumentException("Fieldname missing");

            var rowInd = _layout.FindRow(v3FieldName, 1, _ciName);

            // Zero or a negative index means no layout row has this name in the name column.
            if (rowInd <= 0)
                throw new Exception("Could not find field with name " + v3FieldName);

            // The grid index is the layout lookup's position minus one, so a field found at row 3
            // is written to index 2 of the current line.
            _transData[rowInd - 1, _currentLine] = value;
        }

        public void Clear()
        {
            _transData.TextData = "";
            _currentLine = 0;
        }

        public string ExecuteToLedger(string numberSeries)
        {
            // Created on first use and kept for later calls until Dispose.
            if (_v3LedgerLib == null)
            {
                _v3LedgerLib = CreateObject("uf_BilagsregLib.uf_Bilagsreg");
                _v3LedgerLib.us = PelbenorContextSingleton.Get().GetV3Context();
            }

            // SaveBilag reports success as a boolean. On success the m_bilagsnrList property is
            // returned. Otherwise the call throws with m_error, or with a fixed message when
            // m_error is blank.
            if (_v3LedgerLib.SaveBilag(_transData.TextData, _layout.TextData, numberSeries))
            {
                return (string)_v3LedgerLib.m_bilagsnrList;
            }
            else
            {
                string error = (string)_v3LedgerLib.m_error;
                if (string.IsNullOrWhiteSpace(error))
                    error = "Feil ved bokføring. Feilmelding ikke spesifisert";
                throw new Exception(error);
            }
        }

        private object CreateObject(string progId)
        {
            object objectRef = null;
            // ActivexHelper fills objectRef by reference, and a null result is turned into an
            // exception, so this method never returns null.
            new ActivexHelper().CreateObject(progId, ref objectRef);

            if (objectRef == null)
                throw new Exception("Failed to create instance of " + progId);

            return objectRef;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. The COM object is released only on
            // the disposing path.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_v3LedgerLib != null && Marshal.IsComObject(_v3LedgerLib))
                        Marshal.ReleaseComObject(_v3LedgerLib);
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
