using Microsoft.VisualStudio.TestTools.UnitTesting;
using Torvonix.Core.PageObjects;
using Torvonix.Core.Shell.PageObjects;

namespace Torvonix.Core.PageObjects.Tests
{
    /// <summary>
    /// Starts the web stand-in and the base context from the run settings, as a user's test
    /// project does.
    /// </summary>
    [TestClass]
    public class AssemblySetup
    {
        public static TestContext RunContext;

        [AssemblyInitialize]
        public static void Start(TestContext context)
        {
            RunContext = context;
            WebStandIn.Start(int.Parse(context.Properties["websitePort"].ToString()));
            BaseContext.BaseInit(context);
        }

        [AssemblyCleanup]
        public static void End()
        {
            BaseTestClass.Quit();
            BaseContext.BaseEnd();
            WebStandIn.Stop();
        }
    }
}
