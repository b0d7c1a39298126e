/*
 * Looks up display text in a layout table by caption and assigns it to WinForms controls and tool
 * strip items. GetLayoutString keeps the last loaded layout in static fields and reloads it under
 * a lock only when another layout name is requested; SetControlText routes each supported object
 * type through that lookup.
 */
using System;
using System.Windows.Forms;

using Pelbenor.Common.Layouts;

namespace pelbenor
{
  class layhandler
  {
    static Pelbenor.Common.Layouts.PELBENORLayout m_slay;
    static string                       m_slayName;
    static object obj;
    public static string GetLayoutString(string layname, string val, string defVal, int captionCol=1, int valCol=2, string laytype= "latCtrls")
    {
      if (obj == null)
      {
        obj = new object();
      }
      try
      {
        lock (obj)
        {
          if ((string.IsNullOrEmpty(m_slayName) || !(m_slayName.Equals(layname))))
          {
            //Refresh
            m_slay = new PELBENORLayout(layname, laytype);
            // The name is recorded only when the layout has text, so an empty layout is loaded
            // again on the next call.
            if (!(m_slay.TextData == string.Empty))
              m_slayName = layname;
          }
          int row = m_slay.FindRow(val, captionCol, 1);
          // A row above zero is a match; a match with an empty value cell still returns defVal.
          if (row > 0)
          {
            if (string.IsNullOrEmpty(m_slay.TextArray(valCol, row)))
              return defVal;
            else
              return m_slay.TextArray(valCol, row);
          }
          else
          {
            return defVal;
          }
        }
      }
      catch (Exception)
      {
        // Clearing the cached name forces the layout to be reloaded on the next call.
        m_slayName = "";
        return defVal;
      }
    }

    public static void SetControlText(string layname, object o, string cap, string defVal, int col=2)
    {
      try
      {
        //Type to check', in this case the Control class/namespace.
        Type check = typeof(Control);
        Type checkMenu = typeof(ToolStripMenuItem);
        Type checkTSS = typeof(ToolStripItem);
        if (check.IsInstanceOfType(o))
        {
          Control c = o as Control;
          if (c != null)
            c.Text = GetLayoutString(layname, cap, defVal, 1, col, "latCtrls");
        }
        else if (checkMenu.IsInstanceOfType(o))
        {
          ToolStripMenuItem c = o as ToolStripMenuItem;
          if (c != null)
            c.Text = GetLayoutString(layname, cap, defVal, 1, col, "latCtrls");
        }
        else if (checkTSS.IsInstanceOfType(o))
        {
          ToolStripItem c = o as ToolStripItem;
          if (c != null)
            c.Text = GetLayoutString(layname, cap, defVal, 1, col, "latCtrls");
        }
      }
      catch (Exception) { }
    }
  }
}
