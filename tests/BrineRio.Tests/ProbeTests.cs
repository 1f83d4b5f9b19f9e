using System;
using System.IO;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using Moq;
using Xunit;
using BrineRio.AutomaticVersions;
using BrineRio.VisualStudio;

public class ProbeTests
{
    [Fact]
    public void IdeContextViaReflection()
    {
        var dte = new Mock<DTE2>();
        var cfg = new Mock<SolutionConfiguration2>();
        cfg.Setup(c => c.Name).Returns("Debug"); cfg.Setup(c => c.PlatformName).Returns("Any CPU");
        dte.Setup(d => d.Solution.SolutionBuild.ActiveConfiguration).Returns(cfg.Object);
        typeof(IdeContext).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new IdeContext(dte.Object));
        Assert.Equal("Debug|Any CPU", "Debug".ResolveConfiguration("Any CPU"));
    }

    [Fact]
    public void TraceTaskAndLogger()
    {
        var t = new BrineRio.AutomaticVersions.Diagnostics.TraceTask { Text = "x" };
        Logger.Log(System.Diagnostics.TraceEventType.Information, t);
        Logger.Info("hello {0}", 1);
    }

    [Fact]
    public void Globals()
    {
        var s = BrineRio.AutomaticVersions.DataModels.GlobalIncrementSettings.Current;
        Assert.NotNull(s);
    }
}
