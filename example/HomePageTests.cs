/*
 * Tests the home page in a browser. Assembly setup starts a local web server on the websitePort
 * test property, then initialises the shared base context, and cleanup ends them in reverse order.
 * HomePage reads the signed-in user and the menu texts by CSS selector. The single test checks
 * both, then expects that creating a site twice under one name gives the same Id.
 */
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OpenQA.Selenium;
using Torvonix.Core.PageObjects;
using Torvonix.Core.PageObjects.Scenarios;
using Torvonix.Core.Shell.PageObjects;

namespace Example
{
    [TestClass]
    public class Run
    {
        [AssemblyInitialize]
        public static void Start(TestContext context)
        {
            // The web stand-in plays the platform's web app on this machine.
            WebStandIn.Start(int.Parse(context.Properties["websitePort"].ToString()));
            BaseContext.BaseInit(context);
        }

        [AssemblyCleanup]
        public static void End()
        {
            BaseContext.BaseEnd();
            WebStandIn.Stop();
        }
    }

    /// <summary>
    /// The home page inside the shell.
    /// </summary>
    public class HomePage : BasePageObject
    {
        public static new string Selector { get; } = "torvonix-core-shell-shell";

        public HomePage(PageContext context) : base(context)
        {
        }

        /// <summary>
        /// Each read waits for the element again and takes its current text, so nothing is cached
        /// between reads.
        /// </summary>
        public string SignedInUser => this.WaitFor(By.CssSelector(".user-name")).Text;

        public string[] MenuItems => this.WaitForElements(By.CssSelector(".menu-item")).Select(e => e.Text).ToArray();
    }

    [TestClass]
    public class HomePageTests : BaseTestClass
    {
        [TestCleanup]
        public void End() => OnTestEnd();

        [TestMethod]
        public void SignedInUserSeesTheHomePageAndCanCreateASite()
        {
            NavigateTo("/");
            var home = CreatePageObject<HomePage>();

            Assert.AreEqual("operator", home.SignedInUser);
            CollectionAssert.Contains(home.MenuItems, "Checklists");

            var site = BusinessControlsScenarios.CreateSite("Example Site");
            // The second call with the same name must return the site the first call made, not a
            // new one with another Id.
            Assert.AreEqual(site.Id, BusinessControlsScenarios.CreateSite("Example Site").Id);
        }
    }
}
