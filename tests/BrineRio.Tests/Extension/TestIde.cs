using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using EnvDTE80;
using Moq;
using BrineRio.AutomaticVersions.Diagnostics;
using BrineRio.VisualStudio;

namespace BrineRio.Tests.Extension
{
    /// <summary>
    /// Puts a Moq DTE in IdeContext (Package.GetGlobalService needs WPF, absent under Mono) with
    /// Debug|Any CPU as the active solution configuration.
    /// </summary>
    internal static class TestIde
    {
        public static Mock<DTE2> Install()
        {
            var dte = new Mock<DTE2>();
            var configuration = new Mock<SolutionConfiguration2>();
            configuration.Setup(c => c.Name).Returns("Debug");
            configuration.Setup(c => c.PlatformName).Returns("Any CPU");
            dte.Setup(d => d.Solution.SolutionBuild.ActiveConfiguration).Returns(configuration.Object);
            typeof(IdeContext).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new IdeContext(dte.Object));
            return dte;
        }
    }

    /// <summary>
    /// Collects what reaches Logger's listeners: event messages and TraceTask texts.
    /// </summary>
    internal class CollectingListener : TraceListener
    {
        public readonly List<string> Messages = new List<string>();

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            Messages.Add(eventType + ": " + string.Format(format, args));
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            foreach (var item in data)
                Messages.Add(eventType + ": " + ((item as TraceTask)?.Text ?? item));
        }

        public override void Write(string message) { }
        public override void WriteLine(string message) { }
    }
}

namespace BrineRio.Tests.Extension
{
    /// <summary>
    /// A property bag kept in a dictionary, as the solution file keeps the package's section.
    /// </summary>
    internal class DictionaryPropertyBag : Microsoft.VisualStudio.OLE.Interop.IPropertyBag
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Read(string pszPropName, out object pVar, Microsoft.VisualStudio.OLE.Interop.IErrorLog pErrorLog, uint VARTYPE, object pUnkObj)
        {
            Values.TryGetValue(pszPropName, out pVar);
        }

        public void Write(string pszPropName, ref object pVar)
        {
            Values[pszPropName] = pVar;
        }
    }
}
