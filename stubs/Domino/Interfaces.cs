// Stand-in for the Notes client: the interfaces of its COM interop (namespace Domino), with the
// members this library calls. NotesSessionClass creates a session; its data comes from the file
// that NOTES_DATA_FILE names (format: see NotesSessionClass.cs).
namespace Domino
{
    public enum DB_TYPES
    {
        DATABASE = 1247
    }

    public interface NotesSession
    {
        void Initialize(string a_password);
        string NotesVersion { get; }
        int NotesBuildVersion { get; }
        NotesDatabase GetDatabase(string a_server, string a_file, bool a_createOnFail);
        NotesDbDirectory GetDbDirectory(string a_server);
        string GetEnvironmentString(string a_name, bool a_isSystem);
    }

    public interface NotesDatabase
    {
        bool IsOpen { get; }
        void Open();
        bool OpenWithFailover(string a_server, string a_file);
        string FilePath { get; }
        NotesView GetView(string a_name);
        /// <summary>object[] of NotesView.</summary>
        object Views { get; }
        NotesDocumentCollection AllDocuments { get; }
        NotesDocumentCollection Search(string a_formula, object a_cutoff, int a_maxDocs);
        NotesDocument GetDocumentByUNID(string a_unid);
    }

    public interface IView
    {
        string Name { get; }
        /// <summary>object[] of strings.</summary>
        object ColumnNames { get; }
        int EntryCount { get; }
        NotesDocument GetFirstDocument();
        NotesDocument GetNextDocument(NotesDocument a_document);
        NotesDocument GetNthDocument(int a_n);
    }

    public interface NotesView : IView
    {
    }

    public interface NotesDocumentCollection
    {
        int Count { get; }
        NotesDocument GetFirstDocument();
        NotesDocument GetNextDocument(NotesDocument a_document);
        NotesDocument GetNthDocument(int a_n);
    }

    public interface IDocument
    {
        string UniversalID { get; }
        string NoteID { get; }
        string NotesURL { get; }
        bool HasItem(string a_name);
        /// <summary>object[] of strings, or of doubles for a number item.</summary>
        object GetItemValue(string a_name);
        /// <summary>object[] of NotesItem.</summary>
        object Items { get; }
    }

    public interface NotesDocument : IDocument
    {
    }

    public interface IItem2
    {
        string Name { get; }
    }

    public interface NotesItem : IItem2
    {
    }

    public interface NotesDbDirectory
    {
        NotesDatabase GetFirstDatabase(DB_TYPES a_type);
        NotesDatabase GetNextDatabase();
    }
}
