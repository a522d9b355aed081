/*
 * Holds static helpers shared by the Notes adapter configuration classes. They read attribute and
 * text values from XPath nodes with typed conversion and defaults, turn decimal or 0x-prefixed hex
 * strings into numbers, build small XML fragments and locate the ATLAS configuration file.
 * NotesAtlasConfig derives from this class and calls getAtlasConfigFileByLoaderServices, getValue
 * and getAttribute while loading. The lookup methods report failure through a bool result or an
 * out error string and catch exceptions instead of letting them escape.
 */
using System;
using System.Globalization;
using System.Xml.XPath;
using System.Text;

using CALBEREL.Atlas.Loader;
using Microsoft.Win32;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// ATLAS Notes Adapter Configuration
    /// </summary>
    public class NotesAtlasConfigFunctions
    {
        #region Constants

        /// <summary>
        /// Path of request node (//request/[CreateContact|GetContacts|ModifyContact|DeleteContact])
        /// </summary>
        internal const string FormatRequestNode = "//request/{0}";

        /// <summary>
        /// Name of Type Node
        /// </summary>
        internal const string TypeNode = "type";

        #endregion // Constants

        protected NotesAtlasConfigFunctions()
        {
        }

        #region XML Utilities

        /// <summary>
        /// Appends a node to a string builder object. Builds root note "/request/*/*"
        /// </summary>
        /// <param name="sb">IN|OUT - String Builder object</param>
        /// <param name="sNode">IN - Node name</param>
        /// <param name="sValue">IN - Node value. If null, the node remains empty</param>
        /// <remarks>No remarks</remarks>
        /// <returns> No return value</returns>
        protected static void appendNode(StringBuilder sb, string sNode, string sValue)
        {
            // A null builder or node name appends nothing, while a null value still writes an
            // empty element. For example, ("type", null) gives "<type></type>" plus a line break
            // and ("type", "x") gives "<type>x</type>". The value is appended verbatim.
            if (sb == null) return;
            if (sNode == null) return;

            string sNodeTag = string.Format("<{0}>", sNode);
            sb.Append(sNodeTag);
            if (sValue != null)
            {
                sb.Append(sValue);
            }
            sNodeTag = string.Format("</{0}>", sNode);
            sb.AppendLine(sNodeTag);
        }

        protected static bool getAttribute(XPathNavigator xNode, string s_attr, out bool bValue)
        {
            return getAttribute(xNode, s_attr, false, out bValue);
        }

        /// <summary>
        /// bValue is bDefault whenever the attribute is missing, empty or unconvertible. Because
        /// convert accepts every non-empty string, "no" yields false with a true result and "Yes"
        /// yields true.
        /// </summary>
        protected static bool getAttribute(XPathNavigator xNode, string s_attr, bool bDefault, out bool bValue)
        {
            bValue = bDefault;
            string attrValue = null;
            if (!getAttribute(xNode, s_attr, out attrValue))
                return false;
            bool convResult = convert(attrValue, out bValue);
            if (!convResult)
            {
                bValue = bDefault;
            }
            return convResult;
        }

        protected static bool getAttribute(XPathNavigator xNode, string s_attr, out int nValue)
        {
            return getAttribute(xNode, s_attr, 0, out nValue);
        }

        /// <summary>
        /// Parses decimal or lowercase-0x hex through convert, so Count="0x10" gives 16 and true,
        /// while Count="ten" gives nDefault and false.
        /// </summary>
        protected static bool getAttribute(XPathNavigator xNode, string s_attr, int nDefault, out int nValue)
        {
            nValue = nDefault;
            string attrValue = null;
            if (!getAttribute(xNode, s_attr, out attrValue))
                return false;
            bool convResult = convert(attrValue, out nValue);
            if (!convResult)
            {
                nValue = nDefault;
            }
            return convResult;
        }

        protected static bool getAttribute(XPathNavigator xNode, string a_attr, out string sValue)
        {
            return getAttribute(xNode, a_attr, null, out sValue);
        }

        /// <summary>
        /// The empty namespace URI matches only attributes without a namespace. A missing attribute
        /// returns an empty string, which replaces sDefault in sValue although the result is false.
        /// </summary>
        protected static bool getAttribute(XPathNavigator xNode, string a_attr, string sDefault, out string sValue)
        {
            sValue = sDefault;
            if (xNode == null)
                return false;
            if (a_attr == null)
                return false;
            bool bReturn = false;
            try
            {
                sValue = xNode.GetAttribute(a_attr, "");
                if (!string.IsNullOrEmpty(sValue))
                {
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Reads the value of a node
        /// </summary>
        /// <param name="xNode">IN - xml node</param>
        /// <param name="sValue">OUT - Value of node</param>
        /// <returns>TRUE if value present, FALSE otherwise</returns>
        protected static bool getValue(XPathNavigator xNode, out string sValue)
        {
            // Value is the concatenated text of the node and all its descendants, so
            // <a><b>x</b>y</a> reads as "xy". A whitespace-only value still counts as present.
            sValue = null;
            if (xNode == null)
                return false;
            bool bReturn = false;
            try
            {
                sValue = xNode.Value;
                if (!string.IsNullOrEmpty(sValue))
                {
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Reads the Int32 value of a node
        /// </summary>
        /// <param name="xNode">IN - xml node</param>
        /// <param name="nValue">OUT - Value of node</param>
        /// <returns>TRUE if value present, FALSE otherwise</returns>
        protected static bool getValue(XPathNavigator xNode, out int nValue)
        {
            // nValue is 0 both when the node has no text and when the text is not a number, so
            // only the bool result tells a real 0 from a failure.
            nValue = 0;
            string sValue = null;

            if (!getValue(xNode, out sValue))
            {
                return false;
            }

            return convert(sValue, out nValue);
        }

        /// <summary>
        /// Reads the Int32 value of a node
        /// </summary>
        /// <param name="xNode">IN - xml node</param>
        /// <param name="nValue">OUT - Value of node</param>
        /// <returns>TRUE if value present, FALSE otherwise</returns>
        protected static bool getValue(XPathNavigator xNode, out string sValue, out int nValue)
        {
            // Unlike the single-output overload, sValue keeps the raw text even when conversion
            // fails, so callers can report the bad value.
            nValue = 0;
            sValue = null;

            if (!getValue(xNode, out sValue))
            {
                return false;
            }

            return convert(sValue, out nValue);
        }

        #endregion // XML Utilities

        #region Utilities

        /// <summary>
        /// Converts a string into an integer
        /// </summary>
        /// <param name="sValue">IN - numeric string</param>
        /// <param name="nValue">OUT - interger value. Set to 0 if converstion does not succeed</param>
        /// <returns>True - on success, False on failure</returns>
        protected static bool convert(string sValue, out int nValue)
        {
            // Only a lowercase "0x" prefix on a string longer than two characters selects base 16,
            // where Convert.ToInt32 accepts the prefix and reads the digits as a 32-bit pattern:
            // "0x1F" gives 31 and "0xFFFFFFFF" gives -1. "0X1F" stays base 10 and fails. Any
            // exception, overflow included, yields 0 and false.
            bool bReturn = false;
            nValue = 0;

            if (string.IsNullOrEmpty(sValue))
            {
                return false;
            }

            int numBase = 10;
            if (sValue.Length > 2 && sValue.StartsWith("0x"))
            {
                numBase = 16;
            }
            try
            {
                nValue = Convert.ToInt32(sValue, numBase);
                bReturn = true;
            }
            catch
            {
                nValue = 0;
                bReturn = false;
            }
            return bReturn;
        }

        protected static bool convert(string sValue, out bool bValue)
        {
            // Returns true for every non-empty string, but only "true" or "yes" in any case set
            // bValue, so "1" or "on" give false with a true result.
            bValue = false;
            if (string.IsNullOrEmpty(sValue))
            {
                return false;
            }
            if (string.Compare(sValue, "true", true) == 0)
            {
                bValue = true;
                return true;
            }
            if (string.Compare(sValue, "yes", true) == 0)
            {
                bValue = true;
            }
            return true;
        }

        protected static bool toNumber(string sValue, int nDefault, out int nNumber)
        {
            // Unlike convert, the 0x check ignores case and a failure leaves nDefault. The prefix
            // is stripped before the hex parse, so "0X1a" gives 26. If the hex parse fails, the
            // stripped text is retried as a current-culture decimal, so "0x-5" gives -5.
            nNumber = nDefault;

            if (sValue == null)
            {
                return false;
            }

            int intValue = 0;
            string valueStr = sValue;

            if (sValue.Length > 2 && sValue.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                valueStr = sValue.Substring(2);
                if (int.TryParse(valueStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out intValue))
                {
                    nNumber = intValue;
                    return true;
                }
            }

            if (int.TryParse(valueStr, out intValue))
            {
                nNumber = intValue;
                return true;
            }

            return false;
        }

        #endregion Utilities

        #region Methods
        protected static string getAtlasConfigFileByLoaderServices(out string sError)
        {
            // A thrown exception becomes a null path with its message in sError, which
            // NotesAtlasConfig.initialize stores as LastError.
            sError = null;
            string atlasFilePath = null;
            try
            {
            atlasFilePath = ATLoaderServices.ConfigFilePath;
            }
            catch (Exception e)
            {
                atlasFilePath = null;
                sError = e.Message;
            }
            return atlasFilePath;
        }

        /// <summary>
        /// Obtains the path to ATLAS Configuration (Atlas.xml) from the registry
        /// </summary>
        /// <param name="sError"></param>
        /// <returns></returns>
        protected static string getAtlasConfigFileByRegistry(out string sError)
        {
            // A missing or empty InstallDir returns null with sError from the registry lookup,
            // which is null when the key was read but the value was empty.
            string installDirValue = getInstallDirRegistryValue(out sError);
            if (string.IsNullOrEmpty(installDirValue))
            {
                return null;
            }
            if (installDirValue.Length < 3)
            {
                sError = "getAtlasConfigFile.InvalidConfigFile";
                return null;
            }

            // A backslash is added only when the directory does not already end in '\' or '/', so
            // "D:\Srv" and "D:\Srv\" both give "D:\Srv\Atlas.xml".
            int idx = installDirValue.Length - 1;
            StringBuilder sb = new StringBuilder();
            sb.Append(installDirValue);
            if (('\\' != installDirValue[idx])
                && ('/' != installDirValue[idx]))
            {
                sb.Append('\\');
            }

            sb.Append("Atlas.xml");

            sError = null;
            return sb.ToString();
        }

        protected static string getInstallDirRegistryValue(out string sError)
        {
            // The 32-bit view is tried only when the 64-bit view yields nothing. sError comes from
            // the last view tried, so a 64-bit error is dropped when the 32-bit read succeeds.
            string sInstRoot = getInstallDirRegistryValue(RegistryView.Registry64, out sError);
            if (!string.IsNullOrEmpty(sInstRoot))
            {
                return sInstRoot;
            }
            sInstRoot = getInstallDirRegistryValue(RegistryView.Registry32, out sError);
            return sInstRoot;
        }

        protected static string getInstallDirRegistryValue(RegistryView rview, out string sError)
        {
            // sError is cleared only after the value has been read. Any exception, such as a null
            // regKey from a missing subkey or a non-string value failing the cast, returns null
            // with the full exception text. A missing InstallDir value gives an empty string.
            sError = "getInstallDirRegistryValue.InvalidParam";
            string reg = null;
            try
            {
                using (RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, rview))
                using (RegistryKey regKey = registryKey.OpenSubKey(@"SOFTWARE\CALBEREL\XPhoneServer"))
                {
                    reg = (string)regKey.GetValue("InstallDir", "");
                    sError = null;
                }
            }
            catch (Exception e) { reg = null; sError = e.ToString(); }
            return reg;
        }

        #endregion Methods
    }
}
