/*
 * Provides lazy, shared access to the IDE automation object. `Current` tries to build the single
 * `IdeContext` from the global DTE service on each access until that service returns a `DTE2`,
 * then caches it. `DTE` is a null-tolerant shortcut to that cached object.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

namespace BrineRio.VisualStudio
{
    public class IdeContext
    {
        public static IdeContext Current
        {
            get
            {
                if (_Current == null)
                {
                    // The `as` cast yields null when the service is unavailable or is not a
                    // `DTE2`; in that case nothing is cached and the next access tries again.
                    var p = Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;
                    if (p != null)
                    {
                        _Current = new IdeContext(p);
                    }
                }

                return _Current;
            }
        }

        public static DTE2 DTE
        {
            get
            {
                // This is null whenever `Current` could not be created, so callers must check
                // before using it.
                return Current == null ? null : Current.ApplicationObject;
            }
        }

        public DTE2 ApplicationObject { get; private set; }

        private static IdeContext _Current;

        public IdeContext(DTE2 instance)
        {
            ApplicationObject = instance;
        }
    }
}
