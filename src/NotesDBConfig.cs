namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Where the adapter reads from: the server, the database, the ID's password, and a view or a
    /// filter formula.
    /// </summary>
    public class NotesDBConfig
    {
        public string Servername { get; set; }
        public string DatabaseFilename { get; set; }
        public string Password { get; set; }
        public bool UseView { get; set; }
        public string Viewname { get; set; }
        public bool UseFilter { get; set; }
        public string Filter { get; set; }

        /// <summary>
        /// An independent copy; all members are values or immutable strings.
        /// </summary>
        public NotesDBConfig Clone()
        {
            return (NotesDBConfig)MemberwiseClone();
        }
    }
}
