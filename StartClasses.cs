/*
 * Six start classes, one per host and version, each in its own namespace. Each only forwards the
 * host's Application object to HostAddin, which keeps it and subscribes to the host's events.
 */
namespace Word2007LabArchives.Ribbon
{
    public class Word2007LabArchives : Shared.Ribbon.HostAddin
    {
        /// <summary>
        /// The object stays untyped here; HostAddin uses it only through dynamic calls.
        /// </summary>
        public Word2007LabArchives(object application) : base(application)
        {
        }
    }
}

namespace Word2010LabArchives.Ribbon
{
    public class Word2010LabArchives : Shared.Ribbon.HostAddin
    {
        public Word2010LabArchives(object application) : base(application)
        {
        }
    }
}

namespace Excel2007LabArchives.Ribbon
{
    public class Excel2007LabArchives : Shared.Ribbon.HostAddin
    {
        /// <summary>
        /// The Excel classes differ from the Word ones only by name; which events are hooked rests
        /// on ApplicationType in HostAddin.
        /// </summary>
        public Excel2007LabArchives(object application) : base(application)
        {
        }
    }
}

namespace Excel2010LabArchives.Ribbon
{
    public class Excel2010LabArchives : Shared.Ribbon.HostAddin
    {
        public Excel2010LabArchives(object application) : base(application)
        {
        }
    }
}

namespace PowerPoint2007LabArchives.Ribbon
{
    public class PowerPoint2007LabArchives : Shared.Ribbon.HostAddin
    {
        public PowerPoint2007LabArchives(object application) : base(application)
        {
        }
    }
}

namespace PowerPoint2010LabArchives.Ribbon
{
    public class PowerPoint2010LabArchives : Shared.Ribbon.HostAddin
    {
        public PowerPoint2010LabArchives(object application) : base(application)
        {
        }
    }
}
