namespace LabArchivesAPI.Domain.Enums
{
    public enum ApplicationTypes
    {
        None,
        Word2007,
        Exel2007,
        PowerPoint2007,
        Word2010,
        Excel2010,
        PowerPoint2010
    }
}

namespace LabArchivesAPI.Domain.Office
{
    /// <summary>
    /// The add-in's state for one host: the logged-in user and the flags that tell the event
    /// handlers what kind of save or open is going on.
    /// </summary>
    public class LA_AppContext
    {
        public bool IsFileSave { get; set; }

        public bool IsBeforeClose { get; set; }

        public bool IsSilentOpen { get; set; }

        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        public string ServerAddress { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}

namespace LabArchivesAPI.Domain.Xml
{
    /// <summary>
    /// A notebook entry as the service lists it; ReadOnly is true when it belongs to another user.
    /// </summary>
    public class Entry
    {
        public string EId { get; set; }

        public string FileName { get; set; }

        public string Owner { get; set; }

        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// The metadata kept inside a document as a custom XML part.
    /// </summary>
    public class LabArchives
    {
        public string EId { get; set; }
    }
}
