using System;
using System.Reflection;
using Xunit.Sdk;

// Mono's GDI+ (libgdiplus with fontconfig and pango) is not safe on two threads at once. The fonts,
// brushes and forms a test leaves behind are finalized here, between tests, rather than on the
// finalizer thread while the next test draws.
[assembly: CollectBetweenTests]

[AttributeUsage(AttributeTargets.Assembly)]
sealed class CollectBetweenTestsAttribute : BeforeAfterTestAttribute
{
    public override void After(MethodInfo methodUnderTest)
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
