/*
 * Wraps the IDE automation object and keeps one shared instance, created on first access from the
 * global service provider.
 */
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BrineRio.VisualStudio {
    public class IdeContext {
        private static IdeContext _Current;

        public IdeContext(DTE2 instance) {
            ApplicationObject = instance;
        }

        public DTE2 ApplicationObject { get; private set; }
        public IVsShell Shell { get; private set; }

        public static IdeContext Current {
            get {
                // When the service lookup yields no DTE2, nothing is cached and null is returned,
                // so a later access tries again.
                if (_Current == null) {
                    var dte = Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;
                    if (dte != null)
                        _Current = new IdeContext(dte);
                }

                return _Current;
            }
        }
        public static DTE2 DTE {
            get {
                // Gives null instead of throwing when no context exists.
                return Current != null ? Current.ApplicationObject : null;
            }
        }
    }
}
