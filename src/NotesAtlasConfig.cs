using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// ATLAS Notes Adapter Configuration
    /// </summary>
    public abstract class NotesAtlasConfig<TImpl> : NotesAtlasConfigFunctions, INotesAtlasConfig
        where TImpl : NotesAtlasConfig<TImpl>, new()
    {
        #region Constants

        /// <summary>
        /// Path of adapter specific node (//configuration/adapter/{0}/{1})
        /// </summary>
        public const string FormatAdapterNode = "//configuration/adapter/{0}/{1}";

        /// <summary>
        /// Path of tracing specific node for Debug Config - mailbox (//configuration/adapter/{0}/trace/{1})
        /// </summary>
        public const string FormatAdapterTraceNode = "//configuration/adapter/{0}/trace/{1}";

        /// <summary>
        /// Path of mailbox specific node for Debug Config - mailbox (//configuration/adapter/{0}/mailbox/{1})
        /// </summary>
        public const string FormatAdapterMailboxNode = "//configuration/adapter/{0}/mailbox/{1}";

        /// <summary>
        /// Name of Mailbox Node 
        /// </summary>
        public const string NodeAdapterMailboxName = "name";

        /// <summary>
        /// Name of Debug Mailboxes Node
        /// </summary>
        public const string NodeAdapterDebugMailboxes = "mailboxes";

        /// <summary>
        /// Name of Debug Mail Node
        /// </summary>
        public const string NodeAdapterDebugMail = "mail";

        /// <summary>
        /// Attribute Name of Debug Mailboxes Node
        /// Listing type of mailboxes to trace messages (all|list)
        /// </summary>
        public const string AttrAdapterDebugMailboxesList = "Listing";

        /// <summary>
        /// Name of Mail Node
        /// </summary>
        public const string NodeAdapterMail = "mail";

        /// <summary>
        /// Name of Adapter Node
        /// </summary>
        public const string NodeAdapterName = "name";

        /// <summary>
        /// Name of adapter type Node
        /// </summary>
        public const string NodeAdapterType = "type";

        #endregion // Constants

        #region Fields
        #region Singleton

        /// <summary>
        /// Guards only the lazy creation of s_instance; because the field is static in a generic
        /// class, each TImpl gets its own lock and its own singleton.
        /// </summary>
        private static readonly object s_lock = new Object();
        private static volatile TImpl s_instance = null;

        #endregion // Singleton

        /// <summary>
        /// Per-instance lock for the mailbox name and trace list; the listing type is read without
        /// it.
        /// </summary>
        private readonly object m_lock = new Object();

        #endregion // Fields

        #region Constructor

        protected NotesAtlasConfig()
        {
        }

        #endregion // Constructor

        #region Virtual

        /// <summary>
        /// Hook for derived configs to read extra settings from the same document; it runs last in
        /// initialize, and any exception it throws clears everything already read and sets
        /// LastError.
        /// </summary>
        protected virtual bool addAdapterInitialization(XPathNavigator navigator)
        {
            return true;
        }

        /// <summary>
        /// Returns null for an empty name, and also when no node matches the XPath, so callers must
        /// null-check the result.
        /// </summary>
        protected virtual XPathNavigator selectDebugNode(XPathNavigator navigator, string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                return null;
            }
            string xPath = string.Format(FormatAdapterTraceNode, getAdapterName(), nodeName);
            //No Exception on Failure
            return navigator.SelectSingleNode(xPath);
        }

        /// <summary>
        /// Same contract as selectDebugNode, but under the mailbox branch of the adapter node.
        /// </summary>
        protected virtual XPathNavigator selectMailboxNode(XPathNavigator navigator, string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                return null;
            }
            string xPath = string.Format(FormatAdapterMailboxNode, getAdapterName(), nodeName);
            //No Exception on Failure
            return navigator.SelectSingleNode(xPath);
        }

        /// <summary>
        /// Inserted as {0} in every adapter XPath, so it must match the element name under
        /// //configuration/adapter.
        /// </summary>
        protected abstract string getAdapterName();

        #endregion // Virtual

        #region Properties

        public string LastError
        {
            get { return m_LastError; }
        }

        private string m_LastError;

        private string m_mailboxName;

        public string MailboxName
        {
            get
            {
                lock (m_lock)
                {
                    return m_mailboxName;
                }
            }
        }

        private NotesMailboxTraceListingType m_mailboxListingType;

        public NotesMailboxTraceListingType ListMailboxes
        {
            get
            {
                return m_mailboxListingType;
            }
        }

        private Dictionary<string, string> m_debugMailboxList;

        public Dictionary<string, string> MailboxTraceList
        {
            get
            {
                lock (m_lock)
                {
                    return m_debugMailboxList;
                }
            }
            protected set
            {
                lock (m_lock)
                {
                    m_debugMailboxList = value;
                }
            }
        }

        #endregion // Properties

        /// <summary>
        /// Check if a mailbox should be traced, regardless whether trace is enabled
        /// </summary>
        /// <param name="a_name"></param>
        /// <returns></returns>
        public bool HasTraceMailbox(string a_name)
        {
            if (string.IsNullOrEmpty(a_name))
            {
                return false;
            }

            switch (m_mailboxListingType)
            {
                case NotesMailboxTraceListingType.None:
                    return false;

                case NotesMailboxTraceListingType.All:
                    return true;

                default:
            // List mode: names are matched by their lower-cased key, so "Alice" and "alice" are
            // the same mailbox. A null list, for example when the trace node was missing, means no
            // mailbox is traced.
            lock (m_lock)
            {
                if (m_debugMailboxList == null)
                {
                    return false;
                }

                string key = a_name.ToLower();
                if (m_debugMailboxList.ContainsKey(key))
                {
                    return true;
                }
            }
                    break;
            }
            return false;
        }

        #region Singleton

        /// <summary>
        /// Builds a separate, fully initialized object on every call and never touches the shared
        /// Instance.
        /// </summary>
        public static TImpl CreateInstance()
        {
            TImpl obj = new TImpl();
            obj.initialize();
            return obj;
        }

        public static TImpl Instance
        {
            get
            {
                return getInstance();
            }
        }

        /// <summary>
        /// Double-checked creation: the unlocked read is the fast path, and the second check under
        /// s_lock makes sure only one thread builds and initializes the singleton. It is published
        /// only once initialized, so the fast path never sees it while it is still loading.
        /// </summary>
        private static TImpl getInstance()
        {
            TImpl obj = s_instance;
            if (obj == null)
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                    {
                        TImpl created = new TImpl();
                        created.initialize();
                        s_instance = created;
                    }
                    obj = s_instance;
                }
            }
            return obj;
        }

        #endregion // Singleton

        #region Initialization

        /// <summary>
        /// Reloads under the instance lock so readers holding m_lock never see a half-cleared
        /// state.
        /// </summary>
        private void readConfigFile()
        {
            lock (m_lock)
            {
                initialize();
            }
        }

        private void initialize()
        {
            string sError;
            string sAtlasXmlPath = getAtlasConfigFileByLoaderServices(out sError);
            // A failed path lookup leaves sError set and passes a null path on; XPathDocument then
            // throws, and initialize clears all settings.
            m_LastError = sError;
            initialize(sAtlasXmlPath);
        }

        /// <summary>
        /// Parse ATLAS Configuration and other relevant XMLs
        /// </summary>
        /// <param name="sAtlasXmlPath"></param>
        private void initialize(string sAtlasXmlPath)
        {
            // Clears first so stale values from an earlier load never survive a reload. The catch
            // clears again so a partial read is discarded and the object falls back to None /
            // null, and LastError tells why.
            clear();
            try
            {
                XPathDocument xmlDoc = new XPathDocument(sAtlasXmlPath);
                string xPath;

                XPathNavigator navigator = xmlDoc.CreateNavigator();
                xPath = string.Format(FormatAdapterMailboxNode, getAdapterName(), NodeAdapterMailboxName);
                // A missing mailbox node leaves MailboxName null.
                getValue(navigator.SelectSingleNode(xPath), out m_mailboxName);

                initDebugMailboxes(navigator);
                addAdapterInitialization(navigator);
            }
            catch (Exception e)
            {
                clear();
                // A failed path lookup has already set its own error.
                m_LastError = m_LastError ?? e.Message;
            }
        }

        private void initDebugMailboxes(XPathNavigator a_navigator)
        {
            string xPath;
            string sValue;
            XPathNodeIterator iterator;
            Dictionary<string, string> debugMailboxList = null;
            try
            {
                // //configuration/adapter/{0}/trace/{1}
                xPath = string.Format(FormatAdapterTraceNode, getAdapterName(), NodeAdapterDebugMailboxes);
                XPathNavigator navigatorMailboxesNode = a_navigator.SelectSingleNode(xPath);
                getAttribute(navigatorMailboxesNode, AttrAdapterDebugMailboxesList, out sValue);
                // An attribute that is missing or not recognized gives None, so tracing is off
                // even if names are listed.
                tryParseNotesMailboxTraceListingType(sValue, out m_mailboxListingType);
                // If the mailboxes node is missing, this dereference throws; the catch then leaves
                // the list null while the listing type stays as parsed.
                iterator = navigatorMailboxesNode.SelectChildren(XPathNodeType.Element);
                if (iterator != null)
                {
                    debugMailboxList = new Dictionary<string, string>();
                    foreach (XPathNavigator navigator in iterator)
                    {
                        if (navigator != null)
                        {
                            getValue(navigator, out sValue);
                            // Empty values and duplicate keys are skipped silently. Only element
                            // children are read, so comments and text beside them are no entries.
                            add(sValue, debugMailboxList);
                        }
                    }
                }
            }
            catch
            {
            }
            // Assigned outside the try so the list is always replaced, with null on failure.
            MailboxTraceList = debugMailboxList;
        }

        protected void clear()
        {
            m_mailboxName = null;
            m_mailboxListingType = NotesMailboxTraceListingType.None;
            m_debugMailboxList = null;
        }

        #endregion // Initialization

        #region Static methods

        protected static bool add(string a_value, Dictionary<string, string> a_dict)
        {
            if (string.IsNullOrEmpty(a_value))
            {
                return false;
            }
            try
            {
                // Stored as lower-case key to original spelling. Dictionary.Add throws on a
                // duplicate key, so the first spelling wins.
                a_dict.Add(a_value.ToLower(), a_value);
                return true;
            }
            catch
            {
            }
            return false;
        }



        /// <summary>
        /// Case-insensitive: "ALL" and "List" are accepted; anything else gives None and false.
        /// </summary>
        protected static bool tryParseNotesMailboxTraceListingType(string a_value, out NotesMailboxTraceListingType a_what)
        {
            a_what = NotesMailboxTraceListingType.None;

            if (string.IsNullOrEmpty(a_value))
            {
                return false;
            }

            string sLower = a_value.ToLower();
            if (sLower.CompareTo("all") == 0)
            {
                a_what = NotesMailboxTraceListingType.All;
                return true;
            }
            if (sLower.CompareTo("list") == 0)
            {
                a_what = NotesMailboxTraceListingType.List;
                return true;
            }

            return false;
        }

        #endregion // Static methods
    }
}
