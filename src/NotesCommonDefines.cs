namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	// this class must be a static class -> it is used also in C++ code!!!
	public static class NotesCommonDefines
	{
		// Resource 
		public const string ResourceIdentifier = "VDirAdapterNotesCommon";
		public const string SatelliteAssemblyBaseName = "VDirAdapterNotesCommon";
		/// <summary>
		/// Resolves to "CALBEREL.Atlas.VDir.Adapter.Notes.VDirAdapterNotesCommon".
		/// </summary>
		public const string ResourceBaseName = "CALBEREL.Atlas.VDir.Adapter.Notes." + ResourceIdentifier;
		/// <summary>
		/// Category name used for this library's log entries.
		/// </summary>
		public const string LogCategory = "NotesCommon";
	}
}
