// Stand-in for the host framework (CALBEREL.Atlas.*): columns and the log prefix helper. The
// constant columns stand for the attributes whose values the adapter or the transferer supplies.
namespace CALBEREL.Atlas.VDir
{
    public static class VDFormatStringWithPrefix
    {
        /// <summary>
        /// "prefix: text", or the text alone for an empty prefix.
        /// </summary>
        public static string GetStringWithPrefix(string a_prefix, string a_text)
        {
            if (string.IsNullOrEmpty(a_prefix))
                return a_text;
            return a_prefix + ": " + a_text;
        }
    }

    public interface IVDColumn
    {
        string ID { get; }
    }

    public class VDColumn : IVDColumn
    {
        public string ID { get; private set; }

        public VDColumn(string a_name)
        {
            ID = a_name;
        }
    }

    public class VDConstColumnAdapter : VDColumn { public VDConstColumnAdapter() : base("adapter") { } }
    public class VDConstColumnDistinguishedName : VDColumn { public VDConstColumnDistinguishedName() : base("distinguishedName") { } }
    public class VDConstColumnVDir : VDColumn { public VDConstColumnVDir() : base("vdir") { } }
    public class VDConstColumnObjectClass : VDColumn { public VDConstColumnObjectClass() : base("objectClass") { } }
    public class VDConstColumnAdapterDisplayName : VDColumn { public VDConstColumnAdapterDisplayName() : base("adapterDisplayName") { } }
    public class VDConstColumnAdapterType : VDColumn { public VDConstColumnAdapterType() : base("adapterType") { } }
    public class VDConstColumnAdapterId : VDColumn { public VDConstColumnAdapterId() : base("adapterId") { } }
    public class VDConstColumnDocRef : VDColumn { public VDConstColumnDocRef() : base("docref") { } }
    public class VDConstColumnRecordInfo : VDColumn { public VDConstColumnRecordInfo() : base("recordInfo") { } }
    public class VDConstColumnEditInfo : VDColumn { public VDConstColumnEditInfo() : base("editInfo") { } }
    public class VDConstColumnJpgPhoto : VDColumn { public VDConstColumnJpgPhoto() : base("jpegPhoto") { } }
    public class VDConstColumnJpgPhotoSource : VDColumn { public VDConstColumnJpgPhotoSource() : base("jpegPhotoSource") { } }
    public class VDConstColumnDbAppVersion : VDColumn { public VDConstColumnDbAppVersion() : base("dbAppVersion") { } }
    public class VDConstColumnDbDataBase : VDColumn { public VDConstColumnDbDataBase() : base("dbDataBase") { } }
    public class VDConstColumnDbEntityType : VDColumn { public VDConstColumnDbEntityType() : base("dbEntityType") { } }
    public class VDConstColumnDbInstance : VDColumn { public VDConstColumnDbInstance() : base("dbInstance") { } }
    public class VDConstColumnDbNativeId : VDColumn { public VDConstColumnDbNativeId() : base("dbNativeId") { } }
    public class VDConstColumnDbParentId : VDColumn { public VDConstColumnDbParentId() : base("dbParentId") { } }
    public class VDConstColumnDbServer : VDColumn { public VDConstColumnDbServer() : base("dbServer") { } }
}
