using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Torvonix.Foundation.BusinessOrchestration.SecurityManagement.InputObjects;

namespace Torvonix.Core.PageObjects.Tests
{
    /// <summary>
    /// The shell of the web stand-in, read after signing in.
    /// </summary>
    public class ShellPage : BasePageObject
    {
        public static new string Selector { get; } = "torvonix-core-shell-shell";

        public ShellPage(PageContext context) : base(context)
        {
        }

        public string UserName => this.WaitFor(By.CssSelector(".user-name")).Text;
    }

    /// <summary>
    /// Run settings of our own, for the settings the test run doesn't give.
    /// </summary>
    public class SettingsContext : TestContext
    {
        public SettingsContext(IDictionary properties, params string[] without)
        {
            foreach (DictionaryEntry entry in properties)
            {
                if (!without.Contains(entry.Key))
                {
                    this.Properties[entry.Key] = entry.Value;
                }
            }
        }

        public override IDictionary Properties { get; } = new Hashtable();

        public UnitTestOutcome Outcome { get; set; } = UnitTestOutcome.Failed;

        public override UnitTestOutcome CurrentTestOutcome => this.Outcome;

        public override string TestName => "SettingsTest";

        public System.Collections.Generic.List<string> ResultFiles { get; } = new System.Collections.Generic.List<string>();

        public override void AddResultFile(string fileName) => this.ResultFiles.Add(fileName);

        public override void Write(string message) { }

        public override void Write(string format, params object[] args) { }

        public override void WriteLine(string message) { }

        public override void WriteLine(string format, params object[] args) { }

        public override void DisplayMessage(MessageLevel messageLevel, string message) { }
    }

    [TestClass]
    public class NavigationTests : BaseTestClass
    {
        private static void SignOut()
        {
            NavigateTo("/", NavigateToOptions.None);
            ((IJavaScriptExecutor)Driver).ExecuteScript("sessionStorage.clear();");
        }

        [TestMethod]
        public void BaseInit_ReadsTheSettingsAndDefaults()
        {
            Assert.AreEqual("127.0.0.1", HostName);
            Assert.AreEqual(8147, Port);
            Assert.AreEqual("Test Admin", BaseContext.UserRole);
            Assert.AreEqual("/usr/bin", BaseContext.DriverLocation);
            Assert.AreEqual("en-US", CultureInfo.DefaultThreadCurrentCulture.Name);
            Assert.IsTrue(BaseContext.Headless && BaseContext.ReuseWebDriver && BaseContext.Debug);
            Assert.IsNotNull(AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.GetName().Name == "Torvonix.Core.Shell.PageObjects"));
            var configuration = Torvonix.LightBusinessObjects.Infrastructure.ClientConfigurationProvider.ConfigurationFactory();
            Assert.AreEqual("127.0.0.1:8124", configuration.HostAddress);
            Assert.AreEqual("tester", configuration.UserName);

            try
            {
                BaseContext.BaseInit(new SettingsContext(AssemblySetup.RunContext.Properties, "headless", "windowsize", "userRole", "browser", "chromeLocation"));
                Assert.IsFalse(BaseContext.Headless);
                Assert.AreEqual("1366,768", BaseContext.WindowSize);
                Assert.AreEqual("Almost Admin", BaseContext.UserRole);
                Assert.AreEqual("CHROME", BaseContext.Browser);
                Assert.IsNull(BaseContext.DriverLocation);
                var user = new GetUserByUserAccountInput { UserAccount = "tester" }.GetUserByUserAccountSync().User;
                CollectionAssert.IsSubsetOf(new[] { "Almost Admin", "Test Admin" }, user.Roles.Select(r => r.Name).ToArray());

                Assert.ThrowsExactly<AssertFailedException>(() => BaseContext.BaseInit(new SettingsContext(AssemblySetup.RunContext.Properties, "websiteAdress")));
            }
            finally
            {
                BaseContext.BaseInit(AssemblySetup.RunContext);
            }
        }

        [TestMethod]
        public void Drivers_SharedWhenReusedOwnWithOptionsClosedByInit()
        {
            var shared = Driver;
            Assert.AreSame(BaseContext.Driver, shared);

            chromeOptions = new ChromeOptions();
            var own = Driver;
            Assert.AreNotSame(shared, own);
            Assert.AreEqual(1366L, ((IJavaScriptExecutor)own).ExecuteScript("return window.outerWidth;"));
            Assert.AreEqual(true, ((IJavaScriptExecutor)own).ExecuteScript("return navigator.webdriver;"));

            Init(TestContext);
            Assert.ThrowsExactly<WebDriverException>(() => own.Url);
            Assert.AreSame(shared, Driver);

            BaseContext.BaseEnd();
            Assert.ThrowsExactly<WebDriverException>(() => shared.Url);
            Assert.AreNotSame(shared, Driver);
        }

        [TestMethod]
        public void NavigateTo_SignsInOnlyWhenAsked()
        {
            SignOut();
            NavigateTo("/", NavigateToOptions.None);
            Assert.IsTrue(Driver.FindElement(By.CssSelector(".login-form")).Displayed);

            NavigateTo("/");
            Assert.AreEqual("tester", CreatePageObject<ShellPage>().UserName);
        }

        [TestMethod]
        public void NavigateToWithCredentials_SignsInAsTheGivenUser()
        {
            SignOut();
            NavigateToWithCredentials("/", "", "secret");
            Assert.AreEqual("Enter your user name and password.", Driver.FindElement(By.CssSelector(".login-message")).Text);

            NavigateToWithCredentials("/", "operator", "pw");
            Assert.AreEqual("operator", CreatePageObject<ShellPage>().UserName);
        }

        [TestMethod]
        public void NavigateTo_InDebug_LogsFailedAjaxRequests()
        {
            NavigateTo("/");
            var script = (IJavaScriptExecutor)Driver;
            script.ExecuteScript("window.errors = []; console.error = function (m) { window.errors.push(m); }; $.get('/missing', { id: 3 });");

            var message = WaitFor(driver => script.ExecuteScript("return window.errors[0];"));

            Assert.AreEqual("Error in request:/missing?id=3 data: undefined", message);
        }

        [TestMethod]
        public void Refresh_WaitsForTheShell()
        {
            NavigateTo("/");
            Refresh();
            Assert.IsTrue(Driver.FindElement(By.CssSelector("torvonix-core-shell-shell")).Displayed);

            ((IJavaScriptExecutor)Driver).ExecuteScript("setTimeout(function () { location.reload(); }, 100);");
            WaitForRefreshToEnd();
            Assert.IsFalse(Driver.FindElement(By.CssSelector(".torvonix-loading-container")).Displayed);
        }

        [TestMethod]
        public void NavigateToReportServer_UsesTheSettingOrTheServerConfiguration()
        {
            NavigateToReportServer();
            Assert.AreEqual($"http://reporter:reportpass@127.0.0.1:{Port}/ReportServer/report.html", Driver.Url);
            Assert.AreEqual("Report Server", Driver.Title);

            var settings = new SettingsContext(AssemblySetup.RunContext.Properties);
            settings.Properties["reportServerUrl"] = $"http://localhost:{Port}/ReportServer/report.html";
            try
            {
                BaseContext.BaseInit(settings);
                NavigateToReportServer();
                Assert.AreEqual($"http://reporter:reportpass@localhost:{Port}/ReportServer/report.html", Driver.Url);
            }
            finally
            {
                BaseContext.BaseInit(AssemblySetup.RunContext);
            }
        }
    }
}
