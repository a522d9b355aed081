// Stand-in for the Notes client: databases, views, document collections, documents, items and
// the database directory, read from the session's data file (see NotesSessionClass.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Domino
{
    internal class DataDatabase : NotesDatabase
    {
        private readonly NotesSessionClass m_session;
        private readonly string m_file;
        private XElement m_database;

        public DataDatabase(NotesSessionClass a_session, string a_file, XElement a_database)
        {
            m_session = a_session;
            m_file = a_file;
            m_database = a_database;
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Throws a COMException for a database that the data doesn't hold.
        /// </summary>
        public void Open()
        {
            IsOpen = Database != null;
        }

        public bool OpenWithFailover(string a_server, string a_file)
        {
            m_database = m_session.FindDatabaseWithFailover(a_server, a_file);
            IsOpen = m_database != null;
            return IsOpen;
        }

        public string FilePath
        {
            get { return m_database == null ? m_file : (string)m_database.Attribute("file"); }
        }

        /// <summary>
        /// The common name of the server that holds the database: "CN=Alpha/O=Example" gives
        /// "Alpha".
        /// </summary>
        internal string ServerCommonName
        {
            get
            {
                string name = ((string)Database.Parent.Attribute("name")).Split('/')[0];
                return name.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? name.Substring(3) : name;
            }
        }

        private XElement Database
        {
            get
            {
                if (m_database == null)
                    throw new COMException("Database " + m_file + " has not been opened yet.");
                return m_database;
            }
        }

        private IEnumerable<XElement> Documents
        {
            get { return Database.Elements("document"); }
        }

        /// <summary>
        /// Null for a view the database doesn't hold.
        /// </summary>
        public NotesView GetView(string a_name)
        {
            XElement view = Database.Elements("view").FirstOrDefault(a_view => NotesSessionClass.Matches(a_view, "name", a_name));
            return view == null ? null : new DataView(this, view);
        }

        public object Views
        {
            get { return Database.Elements("view").Select(a_view => (object)new DataView(this, a_view)).ToArray(); }
        }

        public NotesDocumentCollection AllDocuments
        {
            get { return new DataDocumentList(this, Documents); }
        }

        /// <summary>
        /// Throws a COMException for a formula outside the part of the formula language that
        /// NotesFormula knows.
        /// </summary>
        public NotesDocumentCollection Search(string a_formula, object a_cutoff, int a_maxDocs)
        {
            // The cutoff argument is ignored in this stub, so every document the formula takes is
            // returned. Notes, by contrast, searches only documents created or modified since the
            // cutoff date when one is given.
            IEnumerable<XElement> found = Select(a_formula);
            return new DataDocumentList(this, a_maxDocs > 0 ? found.Take(a_maxDocs) : found);
        }

        internal IEnumerable<XElement> Select(string a_formula)
        {
            return Documents.Where(NotesFormula.Compile(a_formula));
        }

        public NotesDocument GetDocumentByUNID(string a_unid)
        {
            XElement document = Documents.FirstOrDefault(a_doc => NotesSessionClass.Matches(a_doc, "unid", a_unid));
            if (document == null)
                throw new COMException("Invalid universal id " + a_unid + ".");
            return new DataDocument(this, document);
        }
    }

    /// <summary>
    /// A document collection: its documents in the data's order, numbered from 1.
    /// </summary>
    internal class DataDocumentList : NotesDocumentCollection
    {
        private readonly DataDatabase m_database;
        private readonly List<XElement> m_documents;

        public DataDocumentList(DataDatabase a_database, IEnumerable<XElement> a_documents)
        {
            m_database = a_database;
            m_documents = a_documents.ToList();
        }

        public int Count
        {
            get { return m_documents.Count; }
        }

        public NotesDocument GetFirstDocument()
        {
            return GetNthDocument(1);
        }

        public NotesDocument GetNextDocument(NotesDocument a_document)
        {
            int index = m_documents.FindIndex(a_doc => NotesSessionClass.Matches(a_doc, "unid", a_document.UniversalID));
            return index < 0 ? null : GetNthDocument(index + 2);
        }

        public NotesDocument GetNthDocument(int a_n)
        {
            return a_n < 1 || a_n > m_documents.Count ? null : new DataDocument(m_database, m_documents[a_n - 1]);
        }
    }

    /// <summary>
    /// A view: the documents that its selection formula takes, and its column names.
    /// </summary>
    internal class DataView : DataDocumentList, NotesView
    {
        private readonly XElement m_view;

        public DataView(DataDatabase a_database, XElement a_view)
            : base(a_database, a_database.Select((string)a_view.Attribute("selection")))
        {
            m_view = a_view;
        }

        public string Name
        {
            get { return (string)m_view.Attribute("name"); }
        }

        public object ColumnNames
        {
            get { return m_view.Elements("column").Select(a_column => (object)a_column.Value).ToArray(); }
        }

        public int EntryCount
        {
            get { return Count; }
        }
    }

    internal class DataDocument : NotesDocument
    {
        private readonly DataDatabase m_database;
        private readonly XElement m_document;

        public DataDocument(DataDatabase a_database, XElement a_document)
        {
            m_database = a_database;
            m_document = a_document;
        }

        public string UniversalID
        {
            get { return (string)m_document.Attribute("unid"); }
        }

        public string NoteID
        {
            get { return (string)m_document.Attribute("noteid"); }
        }

        public string NotesURL
        {
            get { return string.Format("notes://{0}/{1}/0/{2}?OpenDocument", m_database.ServerCommonName, m_database.FilePath, UniversalID); }
        }

        public bool HasItem(string a_name)
        {
            return NotesFormula.FindItem(m_document, a_name) != null;
        }

        public object GetItemValue(string a_name)
        {
            XElement item = NotesFormula.FindItem(m_document, a_name);
            if (item == null)
                return new object[0];
            return item.Elements().Select(a_value => a_value.Name == "number"
                ? (object)double.Parse(a_value.Value, CultureInfo.InvariantCulture)
                : a_value.Value).ToArray();
        }

        public object Items
        {
            get { return m_document.Elements("item").Select(a_item => (object)new DataItem((string)a_item.Attribute("name"))).ToArray(); }
        }
    }

    internal class DataItem : NotesItem
    {
        public DataItem(string a_name)
        {
            Name = a_name;
        }

        public string Name { get; private set; }
    }

    internal class DataDbDirectory : NotesDbDirectory
    {
        private readonly NotesSessionClass m_session;
        private readonly string m_server;
        private List<XElement> m_databases;
        private int m_next;

        public DataDbDirectory(NotesSessionClass a_session, string a_server)
        {
            m_session = a_session;
            m_server = a_server;
        }

        /// <summary>
        /// Throws a COMException for a server that the data doesn't hold.
        /// </summary>
        public NotesDatabase GetFirstDatabase(DB_TYPES a_type)
        {
            XElement server = m_session.FindServer(m_server);
            if (server == null)
                throw new COMException("Server " + m_server + " not found.");
            // The type argument is ignored in this stub, so every database element under the
            // server is listed. Notes, by contrast, returns only databases of the requested type,
            // such as databases, templates or replica candidates.
            m_databases = server.Elements("database").ToList();
            m_next = 0;
            return GetNextDatabase();
        }

        public NotesDatabase GetNextDatabase()
        {
            if (m_databases == null || m_next >= m_databases.Count)
                return null;
            XElement database = m_databases[m_next++];
            return new DataDatabase(m_session, (string)database.Attribute("file"), database);
        }
    }

    /// <summary>
    /// The part of the Notes formula language that the stand-in evaluates: an optional SELECT,
    /// then terms @All or Item = "text", joined by &amp; and |. A formula outside that throws a
    /// COMException, as Notes does for one it can't compile.
    /// </summary>
    internal static class NotesFormula
    {
        private static readonly System.Text.RegularExpressions.Regex s_term =
            new System.Text.RegularExpressions.Regex("^\\s*(?:(@All)|([A-Za-z_$][\\w$]*)\\s*=\\s*\"([^\"]*)\")\\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public static Func<XElement, bool> Compile(string a_formula)
        {
            string body = (a_formula ?? string.Empty).Trim();
            if (body.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase))
                body = body.Substring("SELECT ".Length);
            List<List<Func<XElement, bool>>> alternatives = body.Split('|')
                .Select(a_alternative => a_alternative.Split('&').Select(compileTerm).ToList())
                .ToList();
            return a_document => alternatives.Any(a_terms => a_terms.All(a_term => a_term(a_document)));
        }

        private static Func<XElement, bool> compileTerm(string a_term)
        {
            var match = s_term.Match(a_term);
            if (!match.Success)
                throw new COMException("Formula error: " + a_term.Trim());
            if (match.Groups[1].Success)
                return a_document => true;
            string name = match.Groups[2].Value;
            string value = match.Groups[3].Value;
            return a_document =>
            {
                XElement item = FindItem(a_document, name);
                return item != null && item.Elements().Any(a_value => a_value.Value == value);
            };
        }

        internal static XElement FindItem(XElement a_document, string a_name)
        {
            return a_document.Elements("item").FirstOrDefault(a_item => NotesSessionClass.Matches(a_item, "name", a_name));
        }
    }
}
