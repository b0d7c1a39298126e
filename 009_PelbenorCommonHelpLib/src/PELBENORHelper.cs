/*
 * Static helpers for a WinForms client. They cover text and hash utilities, COM calls for licences
 * and user help, screen and form sizing, parsing of delimited text into DataTables,
 * reflection-based copying and comparing of object properties, and error logging. Most methods
 * catch their own exceptions, log them through LogException with a new StackFrame of the helper
 * that caught them, and return a neutral value such as false, null, 0 or the input. The clone
 * methods form a cycle: CloneObject makes a deep copy, ObjectPropertiesChanged compares an object
 * with a clone held in one of its own properties, and RestoreObjectFromClone copies the clone's
 * values back. The logging methods read client, year and user from PelbenorContextSingleton, hand
 * them to LoggerSingleton, and swallow any failure of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdoWrapper;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing;
using Pelbenor.BizFactory;
using Pelbenor.BizFactory.Logger;
using System.Diagnostics;
using System.Xml;
using System.Data;
using System.Reflection;
using TEXTLib;
using System.Runtime.InteropServices;
using Pelbenor.Common.HelpLib.Data;

namespace Pelbenor.Common.HelpLib
{
    public class PELBENORHelper
    {
        public static String TrimInvalidXMLChars(String value)
        {
            return new string(value.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray()).Trim();
        }

        /// <summary>
        /// Calculate MD5 from String
        /// </summary>
        public static String CalculateMD5FromString(String hashMe)
        {
            // The hash is taken over the UTF-8 bytes, so non-ASCII letters hash by their
            // multi-byte form.
            UTF8Encoding enc = new UTF8Encoding();
            Byte[] md5Bytes = enc.GetBytes(hashMe);

            var md = CryptoConfig.CreateFromName("MD5") as MD5;
            // BitConverter gives "AB-01-..."; removing the dashes and lowering the case yields the
            // usual 32-character lowercase hex digest.
            return BitConverter.ToString(md.ComputeHash(md5Bytes)).Replace("-", String.Empty).ToLower();
        }

        /// <summary>
        /// Calculate MD5 on byte[] data
        /// </summary>
        /// <param name="data">Byte[]</param>
        /// <returns>Generated hash</returns>
        public static string GetMD5Sum(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                // Same hex formatting as CalculateMD5FromString, but over raw bytes with no text
                // encoding step.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Calculate MD5 from file
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>Generated hash</returns>
        public static string GetMD5SumFromFile(string filename)
        {
            using (var md5 = MD5.Create())
            {
                // The file is streamed into the hash rather than loaded whole. A missing or locked
                // file throws to the caller, since nothing here catches it.
                using (var stream = File.OpenRead(filename))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
        }

        /// <summary>
        /// Asks the COM component uAccessCheckLib.uAccessHelper whether a licence exists for
        /// functionName; showMsg is passed through to it. Any failure is logged and reported as no
        /// licence.
        /// </summary>
        public static bool HasLicence(string functionName, bool showMsg)
        {
            Object uAccessHelper = null;
            Object retHasLicence = null;

            try
            {
                AdoWrapper.ActivexHelper activexHelper = new AdoWrapper.ActivexHelper();
                activexHelper.CreateObject("uAccessCheckLib.uAccessHelper", ref uAccessHelper);

                // The component receives the V3 context through its "US" property before
                // HasLicence is called on it.
                activexHelper.SetRefProperty(uAccessHelper, "US", PelbenorContextSingleton.Get().GetV3Context());
                activexHelper.CallFunction(uAccessHelper, "HasLicence", ref retHasLicence, new Object[] { functionName, showMsg });

                // A null result means false. A result that is not a bool fails the cast, which is
                // caught, so that also ends in false.
                return (retHasLicence != null && (bool)retHasLicence);
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
            }
            finally
            {
                if (uAccessHelper != null)
                {
                    // The finally block runs on the success return too, so the COM object is
                    // released on every path once it has been created.
                    Marshal.ReleaseComObject(uAccessHelper);
                    uAccessHelper = null;
                }
            }

            return false;
        }

        public static String RemoveInvalidFileNameChars(String filename, String replaceChar = "")
        {
            // Splitting on every invalid character and joining with replaceChar replaces each one
            // in place. With "_", "a::b" becomes "a__b", because the two colons leave an empty
            // piece between them; with the default "" they are simply removed.
            return String.Join(replaceChar, filename.Split(Path.GetInvalidFileNameChars()));
        }

        public static string GetComputerName()
        {
            // The ClientName environment variable is preferred, and the machine's own name is used
            // only when it is unset or empty.
            String compname = System.Environment.GetEnvironmentVariable("ClientName");
            if (String.IsNullOrEmpty(compname))
                compname = System.Environment.MachineName;

            return compname;
        }

        
        /// <summary>
        /// Opens help for funcDesc through the COM component uhelpMeLib.uhelpMe, using the
        /// context's ActiveX helper. Unlike most helpers here it does not catch errors: a failed
        /// creation throws to the caller.
        /// </summary>
        public static void OpenUserHelp(String funcDesc, int index = 0)
        {
            Object helpLib = null;
            try
            {
                PelbenorContext uc = PelbenorContextSingleton.Get();
                ActivexHelper activexHelper = uc.GetActiveXHelper();
                if (activexHelper.CreateObject("uhelpMeLib.uhelpMe", ref helpLib))
                {
                    activexHelper.SetRefProperty(helpLib, "us", uc.GetV3Context());
                    activexHelper.CallMethod(helpLib, "StartHelp", new object[] { funcDesc, index });
                }
                else
                {
                    throw new Exception("Failed to create instance of uHelpMeLib.uHelpMe");
                }
            }
            finally
            {
                helpLib = null;
            }
        }

        /// <summary>
        /// Legg til skråstrek på path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string EnsureLastSlash(string path)
        {
            try
            {
                // Null or empty input is returned unchanged, so no lone backslash is produced.
                if (String.IsNullOrEmpty(path))
                    return path;

                // A run of trailing backslashes collapses to exactly one. For "C:\t\\", i starts
                // at the last index 5, steps back to 4 while the char before it is a backslash,
                // and stops at 't'. Substring(0,4) plus one backslash gives "C:\t\". Forward
                // slashes are not treated as separators.
                if (path.EndsWith(@"\"))
                {
                    int i = path.LastIndexOf(@"\");
                    while (i > 0 && path.ElementAt(i - 1) == '\\')
                        i--;
                    return path.Substring(0, i) + @"\";
                }

                return path + @"\";
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return path;
            }
        }

        public static bool CenterForm(Form frm, int screenIndex = 0)
        {
            try
            {
                // An invalid screenIndex throws inside the try and is logged, and the method
                // returns false.
                System.Drawing.Rectangle resolution = Screen.AllScreens[screenIndex].Bounds;

                // The position is worked out from the screen's width and height alone, measured
                // from coordinate 0, and not from the screen's Left or Top.
                frm.Left = (resolution.Width / 2) - (frm.Width / 2);
                frm.Top = (resolution.Height / 2) - (frm.Height / 2);
                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        /// <summary>
        /// Suggests a window size that keeps the screen's aspect ratio. It has no try, so a bad
        /// screenIndex throws to the caller.
        /// </summary>
        public static Size GetRecomendedWindowDefaultSize(int wMargin, int minWMaring = 100, int useMinMarginOnWidthSmallerThan = 1100, int screenIndex = 0)
        {
            decimal screenRatio = (decimal)Screen.AllScreens[screenIndex].Bounds.Width / (decimal)Screen.AllScreens[screenIndex].Bounds.Height;
            int useWidth = Screen.AllScreens[screenIndex].Bounds.Width;
            Size recom;
            recom = new Size();

            // Screens at or below the threshold use the smaller margin. A 1024x768 screen gets
            // margin 100, giving width 924 and height 924/1.333… = 693.
            if(useWidth <= useMinMarginOnWidthSmallerThan)
                wMargin = minWMaring;

            recom.Width = useWidth - wMargin;
            // The cast truncates. A 1920x1080 screen with wMargin 200 gives width 1720 and height
            // 1720/1.777… ≈ 967.5, which becomes 967.
            recom.Height = (int)(recom.Width / screenRatio);
            return recom;
        }

        public static AspectRatio GetScreenAspectRatio(int index = 0)
        {
            decimal screenRatio = (decimal)Screen.AllScreens[index].Bounds.Width / (decimal)Screen.AllScreens[index].Bounds.Height;

            // Both bounds are strict, so only ratios between 1.6 and 1.8 count as widescreen.
            // 1920x1080 (1.777) qualifies; 1920x1200 (exactly 1.6), 1280x1024 (1.25) and 2560x1080
            // (2.37) all fall back to FourThree.
            if (screenRatio < 1.8m && screenRatio > 1.6m)
                return AspectRatio.Widescreen;

            return AspectRatio.FourThree;
        }

        private static int GetGreatestCommonDivisor(int a, int b)
        {
            // Euclid's algorithm by recursion: (1920,1080) → (1080,840) → (840,240) → (240,120) →
            // (120,0), which returns 120.
            if (b != 0)
                return GetGreatestCommonDivisor(b, a % b);
            else
                return a;
        }

        public static Icon GetPelbenorIcon()
        {
            return Pelbenor.Common.HelpLib.Properties.Resources.PelbenorIcon_2023;
        }

        public static Image GetImageFromIconID(String ident, Size sz)
        {
            try
            {
                // When GetIconFromID fails it has already logged and returned null. ToBitmap on
                // null then throws here and is logged a second time, and null is returned.
                return GetIconFromID(ident, sz).ToBitmap();
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return null;
            }
        }

        public static Icon GetIconFromID(String ident, Size sz)
        {
            try
            {
                // Loads "<base path>\Res\Rh\<ident>.rhi" as an icon file at the requested size. A
                // missing file is logged and gives null.
                return new Icon(String.Format("{0}\\Res\\Rh\\{1}.rhi", PelbenorContextSingleton.Get().ApplicatonBasePath, ident), sz);
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return null;
            }
        }

        
        
        public static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            // The same reference, including both being null, counts as equal before any null or
            // length checks run.
            if (ReferenceEquals(a1, a2))
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            var comparer = EqualityComparer<T>.Default;
            // Elements are compared pairwise with EqualityComparer<T>.Default, so order matters
            // and null elements are equal only to null.
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up a public instance field named invokeMe, casts its value to a delegate and
        /// invokes each handler in invocation-list order with eventParams. When the field is
        /// missing or no handler is attached, the chain throws a NullReferenceException. Nothing is
        /// caught here, so any error, including one from a handler, reaches the caller.
        /// </summary>
        public static void FirePublicEvent(Object onMe, String invokeMe, params object[] eventParams )
        {
            foreach (Delegate d in ((MulticastDelegate)onMe.GetType().GetField(invokeMe, BindingFlags.Instance | BindingFlags.Public).GetValue(onMe)).GetInvocationList())
                d.Method.Invoke(d.Target, eventParams);
        }

        /// <summary>
        /// Same as FirePublicEvent, but the backing field is looked up among non-public instance
        /// fields.
        /// </summary>
        public static void FireEvent(Object onMe, String invokeMe, params object[] eventParams)
        {
            foreach (Delegate d in ((MulticastDelegate)onMe.GetType().GetField(invokeMe, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(onMe)).GetInvocationList())
                d.Method.Invoke(d.Target, eventParams);
        }

        

        /// <summary>
        /// Splits textData into rows and fields with the dividers from c_text settings, where each
        /// divider setting must convert to a single char. The first row supplies the column names
        /// and every column is typed String. For "A;B\n1;2" with '\n' and ';' this gives columns A
        /// and B and one row 1, 2.
        /// </summary>
        public static bool DataTableFromTextData(String textData, out DataTable dTable)
        {
            dTable = new DataTable();

            try
            {
                c_text textSettings = new c_text();

                char rowDivider = Convert.ToChar(textSettings.TextdataRowDivider);
                char colDivider = Convert.ToChar(textSettings.TextdataColumnDivider);

                String[] sdata = textData.Split(rowDivider);

                foreach (String header in sdata[0].Split(colDivider))
                    dTable.Columns.Add(header, typeof(String));

                // A row with fewer fields leaves the remaining columns DBNull. A row with more
                // fields makes Rows.Add throw, which gives false with dTable partly filled. A
                // trailing row divider adds a final row whose first field is "".
                for (int i = 1; i < sdata.Length; i++)
                    dTable.Rows.Add(sdata[i].Split(colDivider));

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        /// <summary>
        /// Without headers, every row including the first is data, and the columns are named Col0,
        /// Col1 and so on. Their count comes from the first row, so "1;2\n3;4" gives columns Col0
        /// and Col1 and two rows.
        /// </summary>
        public static bool DataTableFromTextData(String textData, bool hasHeaders, out DataTable dTable)
        {
            if (hasHeaders)
                return DataTableFromTextData(textData, out dTable);

            dTable = new DataTable();
            
            try
            {
               c_text textSettings = new c_text();


                char rowDivider = Convert.ToChar(textSettings.TextdataRowDivider);
                char colDivider = Convert.ToChar(textSettings.TextdataColumnDivider);

                String[] sdata = textData.Split(rowDivider);
                String[] columns = sdata[0].Split(colDivider);

                for (int i = 0; i < columns.Count(); i++)
                    dTable.Columns.Add("Col" + i.ToString(), typeof(String));

                for (int i = 0; i < sdata.Length; i++)
                    dTable.Rows.Add(sdata[i].Split(colDivider));

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        /// <summary>
        /// Same parsing as the header-row overload, but the caller supplies the dividers instead of
        /// reading them from c_text.
        /// </summary>
        public static bool DataTableFromTextData(String textData, char rowDivider, char colDivider, out DataTable dTable)
        {
            dTable = new DataTable();

            try
            {
                String[] sdata = textData.Split(rowDivider);

                foreach (String header in sdata[0].Split(colDivider))
                    dTable.Columns.Add(header, typeof(String));

                for (int i = 1; i < sdata.Length; i++)
                    dTable.Rows.Add(sdata[i].Split(colDivider));

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        public static String GetClientName()
        {
            // Returns the first cell of the first row as text. A null table gives null. An empty
            // table throws on Rows[0], because this method catches nothing.
            DataTable dTable = HelperData.GetClientName();
            if (dTable!=null)
            {
                return dTable.Rows[0][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns the pixel height the control needs to show content word-wrapped at its current
        /// width. A null font falls back to the control's own font, and any error gives 0.
        /// </summary>
        public static int GetContentHeight(string content, Control contentHolder, Font contentFont)
        {
            try
            {
                if (contentFont == null)
                {
                    contentFont = contentHolder.Font;
                }
                Size txtSize = new Size(contentHolder.Width, int.MaxValue);
                // Adds the border and non-client height plus 3 pixels. Text measuring 45 px in a
                // control of height 30 with a client height of 26 gives 45 + 4 + 3 = 52.
                int additionalHeight = contentHolder.Height - contentHolder.ClientSize.Height;
                TextFormatFlags flags = TextFormatFlags.WordBreak;
                txtSize = TextRenderer.MeasureText(content, contentFont, txtSize, flags);
                return txtSize.Height + additionalHeight+3;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return 0;
            }
        }

        public static Boolean RestoreObjectFromClone(Object clone, Object restoreMe)
        {
            Type t = clone.GetType();

            // The runtime types must match exactly, so an instance of a subclass is rejected with
            // false.
            if (t != restoreMe.GetType())
                return false;
            try
            {
                // Copies every property declared on the type itself, public or non-public, from
                // the clone onto restoreMe, but skips "_clone" so the clone stays attached. A
                // property without a setter throws, which gives false after the earlier properties
                // have already been copied.
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (pi.Name != "_clone")
                    {
                        Object fromMe = pi.GetValue(clone, null);
                        pi.SetValue(restoreMe, fromMe, null);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        /// <summary>
        /// Merge to objects, keeping properties declared for this only
        /// </summary>
        /// <param name="oldObject">The objekt whos declared to be merged</param>
        /// <param name="newObject">The object whos properties will be overwritten</param>
        /// <returns>True if success</returns>
        public static Boolean MergeObjectsKeepPrivate(Object oldObject, Object newObject)
        {
            Type t = oldObject.GetType();

            if (t != newObject.GetType())
                return false;
            try
            {
                // Copies the non-public instance properties from oldObject onto newObject, so
                // newObject keeps oldObject's internal state and its own public values. It stops
                // at the first property that fails.
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    Object fromMe = pi.GetValue(oldObject, null);
                    pi.SetValue(newObject, fromMe, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return true; //If fails for one property, all other properties are already set - so it is reasonable that it should return true
            }
        }

        /// <summary>
        /// Merge to objects, keeping specified propertys
        /// </summary>
        /// <param name="oldObject">The objekt whos declared to be merged</param>
        /// <param name="newObject">The object whos properties will be overwritten</param>
        /// <param name="propertiesToKeep">String of property names that should not be overridden</param>
        /// <returns>True if success</returns>
        public static Boolean MergeObjects(Object oldObject, Object newObject, params object[] propertiesToKeep)
        {
            Type t = oldObject.GetType();

            // A null list of names gives false. An empty list gives true without copying anything.
            if (t != newObject.GetType() || propertiesToKeep == null)
                return false;
            try
            {
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Contains compares each item with the property name by object equality, so
                    // only string items with the exact case match: "name" does not keep "Name".
                    if (propertiesToKeep.Contains(pi.Name))
                    {
                        Object fromMe = pi.GetValue(oldObject, null);
                        pi.SetValue(newObject, fromMe, null);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        /// <summary>
        /// Check if the Clone and the oridinal object is different
        /// </summary>
        /// <param name="checkMe">The Class</param>
        /// <param name="CloneVarName">The name of the variable wich holds the clone</param>
        /// <param name="checkAll">Wheter to check all fields or just declared fields</param>
        /// <returns>A boolean including all wheter there exists any change or not</returns>
        public static Boolean ObjectPropertiesChanged(Object checkMe, String CloneVarName = "_clone", Boolean checkAll = false)
        {
            if (checkMe == null)
                return false;

            Type t = checkMe.GetType();
            // The clone is read from a property declared on the type with the name CloneVarName.
            // If no such property exists, GetProperty returns null and the call throws to the
            // caller.
            Object cloneObj = t.GetProperty(CloneVarName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetValue(checkMe, null);

            // With no clone stored there is nothing to compare against, so the object is reported
            // as unchanged.
            if (cloneObj == null)
                return false;

            // By default only public properties, including inherited ones, are compared. checkAll
            // switches to the properties declared on the type itself, public and non-public.
            PropertyInfo[] propertys = t.GetProperties();
            if(checkAll)
                propertys = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (PropertyInfo pi in propertys)
            {
                if (pi.Name != CloneVarName)
                {
                    Object origObj = pi.GetValue(checkMe, null);
                    Object cloneObj2 = pi.GetValue(cloneObj, null);
                    Type type = origObj != null ? origObj.GetType() : pi.PropertyType;
                    // Enum values are compared by their names rather than as boxed values.
                    if (type.IsEnum)
                    {
                        origObj = origObj.ToString();
                        cloneObj2 = cloneObj2.ToString();
                    }

                    // Object.Equals compares boxed values and strings by value, and other
                    // reference types without an Equals override by reference. The loop stops at
                    // the first difference found.
                    if (!Object.Equals(origObj, cloneObj2))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Makes a deep copy by serializing into memory, private properties included, and
        /// deserializing. Unlike most helpers here, a failure is logged and then rethrown to the
        /// caller.
        /// </summary>
        public static Object CloneObject(Object cloneMe)
        {
            Polenter.Serialization.SharpSerializer ser = new Polenter.Serialization.SharpSerializer();
            ser.PropertyProvider = new Polenter.Serialization.Advanced.PropertyProvider();
            ser.PropertyProvider.IncludePrivateProps = true;
            MemoryStream mem = new MemoryStream();
            try
            {
                ser.Serialize(cloneMe, mem);
                // Rewinding to the start is needed so Deserialize reads what Serialize just wrote,
                // instead of starting at the end of the stream.
                mem.Position = 0;
                return ser.Deserialize(mem);
            }
            catch(Exception ex)
            {
                LoggerSingleton.Get().NotifyLog(ex, LogType.Error, "Thrown by method ObjectClone in Helper class");

                throw ex;
            }
            finally
            {
                if (mem != null)
                    mem.Dispose();
            }
        }
        /// <summary>
        /// Builds one line per frame, for at most maxLevels frames (default 10), joined with
        /// Environment.NewLine. A null trace gives null, and an error is logged and also gives
        /// null.
        /// </summary>
        public static string GetStackTraceInfo(StackTrace trace, int maxLevels = 10)
        {
            if (trace == null)
                return null;

            try
            {
                List<String> stackToString = new List<string>();
                for (int i = 0; i < maxLevels && i < trace.FrameCount; i++)
                {
                    StackFrame sf = trace.GetFrame(i);
                    stackToString.Add(sf.GetMethod().DeclaringType.Namespace + "." + sf.GetMethod().DeclaringType.Name + "." + sf.GetMethod().DeclaringType.Name + "." + sf.GetMethod().Name);
                }

                return string.Join(Environment.NewLine, stackToString);
            }
            catch(Exception ex)
            {
                LoggerSingleton.Get().NotifyLog("PELBENORHelper --> GetStackTraceInfo: Error trying to find GetStackTraceInfo\n" + ex.Message, LogType.Error);
            }

            return null;
        }
        public static String[] GetStackFrameInfo(StackFrame sf)
        {
            // The result holds namespace, class name and method signature in that order. Slots not
            // reached keep "DataNotFound", so a null frame returns three placeholders and a
            // failure midway keeps the ones already filled.
            String[] stringArray = new String[3] { "DataNotFound", "DataNotFound", "DataNotFound" };

            if (sf == null)
                return stringArray;

            try
            {
                stringArray[0] = sf.GetMethod().DeclaringType.Namespace;
                stringArray[1] = sf.GetMethod().DeclaringType.Name;

                StringBuilder methodAndParametersSb = new StringBuilder();
                // A method Foo(int a) is rendered as "Foo (a(System.Int32) )", with each parameter
                // followed by a space.
                methodAndParametersSb.Append(sf.GetMethod().Name + " (");
                foreach (ParameterInfo pi in sf.GetMethod().GetParameters())
                    methodAndParametersSb.Append(String.Format("{0}({1}) ", pi.Name, pi.ParameterType));
                methodAndParametersSb.Append(")");

                stringArray[2] = methodAndParametersSb.ToString();
            }
            catch(Exception ex)
            {
                LoggerSingleton.Get().NotifyLog("PELBENORHelper --> GetStackFrameInfo: Error trying to find StackFrameInfo\n" + ex.Message, LogType.Error);
            }
            return stringArray;
        }

        /// <summary>
        /// Creates a new instance T of the table dTable
        /// </summary>
        /// <typeparam name="T">Ref object</typeparam>
        /// <param name="dTable">The data table</param>
        /// <param name="tList">The list to add match ojects to - if T contains non declared / set variables, they will be null</param>
        /// <returns></returns>
        public static Boolean TableToList<T>(DataTable dTable, out List<T> tList)
        {
            tList = new List<T>();
            try
            {
                // Only properties declared on T itself are filled, each from the column with the
                // same name.
                PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    // Each row becomes a fresh T, so T needs a parameterless constructor.
                    // Properties with no matching column keep the values that constructor gives
                    // them.
                    Object newObj = Activator.CreateInstance(typeof(T));

                    foreach (PropertyInfo pi in props)
                    {
                        if (dTable.Columns.Contains(pi.Name))
                        {
                            Object val = dTable.Rows[i][pi.Name];
                            // The cell value is assigned without conversion. DBNull, or a column
                            // type that differs from the property type, throws; the method then
                            // returns false and tList holds the rows built so far.
                            pi.SetValue(newObj, val, null);
                        }
                    }

                    tList.Add((T)newObj);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(new StackFrame(), ex);
                return false;
            }
        }

        public static String GetFullMethodNameFromException(Exception error)
        {
            String exceptionPlace = String.Empty;
            try
            {
                if (error != null)
                {
                    // Frame 0 of the exception's trace is the method that threw it. An exception
                    // that was never thrown has no frames, so the lookup fails silently and "" is
                    // returned.
                    StackTrace st = new StackTrace(error);
                    StackFrame sf = st.GetFrame(0);
                    MethodBase mb = sf.GetMethod();
                    exceptionPlace = mb.DeclaringType.Namespace + "." + mb.DeclaringType.Name + "." + mb.Name;
                }
            }
            catch (Exception) { }

            return exceptionPlace;
        }

        /// <summary>
        /// Returns true only when all three parts were read; otherwise it returns false with the
        /// outs left empty or partly filled.
        /// </summary>
        public static bool GetFullMethodNameFromException(Exception error, out String nameSpace, out String className, out String methodName)
        {
            nameSpace = String.Empty;
            className = String.Empty;
            methodName = String.Empty;
            try
            {
                if (error != null)
                {
                    StackTrace st = new StackTrace(error);
                    StackFrame sf = st.GetFrame(0);
                    MethodBase mb = sf.GetMethod();
                    nameSpace = mb.DeclaringType.Namespace;
                    className = mb.DeclaringType.Name;
                    methodName = mb.Name;

                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// The location logged is the method that threw the exception, not the caller. If it cannot
        /// be found, empty strings are logged, because the bool result is ignored.
        /// </summary>
        public static void LogException(Exception ex)
        {
            try
            {
                String nSpace;
                String className;
                String method;

                GetFullMethodNameFromException(ex, out nSpace, out className, out method);

                LoggerSingleton.Get().NotifyLog(
                    PelbenorContextSingleton.Get().Client,
                    PelbenorContextSingleton.Get().Year,
                    PelbenorContextSingleton.Get().CurrentUserName,
                    nSpace,
                    className,
                    method,
                    ex,
                    LogType.Error);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The location logged is the frame passed in; callers here pass new StackFrame(), which
        /// names the helper method that caught the error.
        /// </summary>
        public static void LogException(StackFrame sf, Exception ex)
        {
            try
            {
                String[] infoStrings = GetStackFrameInfo(sf);

                LoggerSingleton.Get().NotifyLog(
                    PelbenorContextSingleton.Get().Client,
                    PelbenorContextSingleton.Get().Year,
                    PelbenorContextSingleton.Get().CurrentUserName,
                    infoStrings[0],
                    infoStrings[1],
                    infoStrings[2],
                    ex,
                    LogType.Error);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Identical to LogException with a frame, except that the entry is logged as Debug.
        /// </summary>
        public static void LogExceptionDebug(StackFrame sf, Exception ex)
        {
            try
            {
                String[] infoStrings = GetStackFrameInfo(sf);

                LoggerSingleton.Get().NotifyLog(
                    PelbenorContextSingleton.Get().Client,
                    PelbenorContextSingleton.Get().Year,
                    PelbenorContextSingleton.Get().CurrentUserName,
                    infoStrings[0],
                    infoStrings[1],
                    infoStrings[2],
                    ex,
                    LogType.Debug);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Here the message goes ahead of the three location strings in place of an exception, and
        /// the caller chooses the log type.
        /// </summary>
        public static void LogMessage(StackFrame sf, String message, LogType logtype)
        {
            try
            {
                String[] infoStrings = GetStackFrameInfo(sf);

                LoggerSingleton.Get().NotifyLog(
                    PelbenorContextSingleton.Get().Client,
                    PelbenorContextSingleton.Get().Year,
                    PelbenorContextSingleton.Get().CurrentUserName,
                    message,
                    infoStrings[0],
                    infoStrings[1],
                    infoStrings[2],
                    logtype);
            }
            catch (Exception) { }
        }
    }
}
