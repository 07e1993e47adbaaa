using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Torvonix.Core.PageObjects.Tests
{
    public class PanelPage : BasePageObject
    {
        public static new string Selector { get; } = "#panel";

        public PanelPage(PageContext context) : base(context)
        {
        }

        public PanelPage(IWebDriver driver, IWebElement element) : base(driver, element)
        {
        }
    }

    public class ItemPage : BasePageObject
    {
        public static new string Selector { get; } = ".item";

        public ItemPage(PageContext context) : base(context)
        {
        }

        public ItemPage(PageContext<BasePageObject> context) : base(context)
        {
        }
    }

    public class MissingPage : BasePageObject
    {
        public static new string Selector { get; } = ".missing";

        public MissingPage(PageContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// Page objects, waits, themes, screenshots and logs in headless Chromium, on the test page
    /// Pages/objects.html served by the web stand-in.
    /// </summary>
    [TestClass]
    public class PageObjectTests : BaseTestClass
    {
        private static readonly By Items = By.CssSelector(".item");

        private IJavaScriptExecutor Script => (IJavaScriptExecutor)Driver;

        private PanelPage Open()
        {
            NavigateTo("/tests/objects.html", NavigateToOptions.None);
            var panel = CreatePageObject<PanelPage>();
            panel.DefaultTimeout = TimeSpan.FromSeconds(3);
            return panel;
        }

        private string TempFolder() => Directory.CreateTempSubdirectory("torvonix").FullName;

        [TestMethod]
        public void BasePageObject_WaitModesAndConstructors()
        {
            var panel = Open();
            Assert.AreEqual("panel", panel.RootElement.GetAttribute("id"));
            Assert.AreEqual("body", panel.CreatePageObject<ItemPage>().ParentElement.TagName);

            Script.ExecuteScript("addItemLater(500);");
            Assert.AreEqual("Four", CreatePageObject<ItemPage>(WaitMode.Always, 3).RootElement.Text);
            Assert.IsNull(CreatePageObject<MissingPage>(WaitMode.Never).RootElement);
            Assert.AreEqual("One", CreatePageObject<ItemPage>(WaitMode.Never).RootElement.Text);

            var wrapped = new PanelPage(Driver, panel.RootElement);
            Assert.AreSame(panel.RootElement, wrapped.RootElement);
            Assert.AreEqual("body", ((PageContext)wrapped.PageContext).ParentElement.TagName);
            // With no search context, a stale root is found again under the parent element.
            wrapped.ParentElement = ((PageContext)wrapped.PageContext).ParentElement;
            wrapped.PageContext.Locator = By.Id("panel");
            Script.ExecuteScript("$('#panel').replaceWith($('#panel').clone());");
            Assert.AreEqual("One", wrapped.WaitFor(Items).Text);
        }

        [TestMethod]
        public void BasePageObject_WaitsFindOrTimeOut()
        {
            var panel = Open();
            Assert.AreEqual("One", panel.WaitFor(Items).Text);
            Assert.AreEqual(3, panel.WaitForElements(Items).Count);
            Assert.ThrowsExactly<WebDriverTimeoutException>(() => panel.WaitFor(By.CssSelector(".missing"), TimeSpan.FromSeconds(1)));
            Assert.ThrowsExactly<WebDriverTimeoutException>(() => panel.WaitForElements(By.CssSelector(".missing"), null, TimeSpan.FromSeconds(1)));
            Assert.AreEqual("visible-button", panel.WaitForClickable(By.Id("visible-button")).GetAttribute("id"));
            Assert.IsTrue(panel.ElementExistsInDom(Items));
            Assert.IsFalse(panel.ElementExistsInDom(panel.RootElement, By.CssSelector(".missing")));

            Assert.IsFalse(panel.IsLoading());
            Script.ExecuteScript("startLoading(300, 1500);");
            panel.WaitForLoadingStart();
            Assert.IsTrue(panel.IsLoading());
            panel.WaitForDisappear(By.CssSelector(".torvonix-loading-container"));
            panel.WaitForLoadingStop();
            Assert.IsFalse(panel.IsLoading());

            var url = Driver.Url;
            Script.ExecuteScript("setTimeout(function () { location.hash = 'next'; }, 300);");
            panel.WaitForPageChange(url);
            StringAssert.EndsWith(Driver.Url, "#next");
        }

        [TestMethod]
        public void BasePageObject_ClicksAndMoves()
        {
            var panel = Open();
            Assert.AreEqual("Clicked", panel.Click(By.Id("visible-button")).Text);

            var hidden = Driver.FindElement(By.Id("hidden-button"));
            panel.Click(hidden, true, "#hidden-button");
            Assert.AreEqual("Clicked", hidden.GetAttribute("textContent"));

            panel.MoveTo(Driver.FindElement(By.Id("hover-button")));
            Assert.AreEqual("Hovered", Driver.FindElement(By.Id("hover-button")).Text);
            panel.MoveTo(0, 500);
            Assert.AreEqual(500L, Convert.ToInt64(Script.ExecuteScript("return window.scrollY;")));
        }

        [TestMethod]
        public void BasePageObject_CreatePageObjects_OnePerMatchAndByEveryOverload()
        {
            var panel = Open();
            CollectionAssert.AreEqual(new[] { "One", "Two", "Three" }, panel.CreatePageObjects<ItemPage>().Select(i => i.RootElement.Text).ToArray());
            CollectionAssert.AreEqual(new[] { "One", "Two", "Three" }, panel.CreatePageObjects<ItemPage>(Items, Driver).Select(i => i.RootElement.Text).ToArray());

            var created = new BasePageObject[]
            {
                panel.CreatePageObject<ItemPage>(typeof(ItemPage), index: 1),
                panel.CreatePageObject<ItemPage>(typeof(ItemPage), ".item", index: 1),
                panel.CreatePageObject<ItemPage, BasePageObject>(".item", index: 1),
                panel.CreatePageObject<ItemPage>(".item", index: 1),
                panel.CreatePageObject<ItemPage>(Items, index: 1),
                panel.CreatePageObject<ItemPage>((ISearchContext)panel.RootElement, index: 1),
                panel.CreatePageObject<ItemPage>(WaitMode.Always, 1),
            };
            Assert.IsTrue(created.All(p => p.RootElement.Text == "Two"));
            Assert.IsNull(panel.CreatePageObject<MissingPage>(WaitMode.Never).RootElement);
        }

        [TestMethod]
        public void BasePageObject_EscapeXPathText_GivesLiteralsTheBrowserAccepts()
        {
            var panel = Open();
            Assert.AreEqual("'Two'", panel.EscapeXPathText("Two"));
            Assert.AreEqual("concat('ab',\"'\",'c',\"'\",'\"')", panel.EscapeXPathText("ab'c'\""));
            Assert.AreEqual("\"'\"", panel.EscapeXPathText("'"));

            Assert.AreEqual(1, Driver.FindElements(By.XPath($"//li[text()={panel.EscapeXPathText("Two")}]")).Count);
            Assert.AreEqual(0, Driver.FindElements(By.XPath($"//li[text()={panel.EscapeXPathText("'")}]")).Count);
            Assert.AreEqual(0, Driver.FindElements(By.XPath($"//li[text()={panel.EscapeXPathText("a'b\"c")}]")).Count);
        }

        [TestMethod]
        public void BaseTestClass_StaticCreatorsAndWaits()
        {
            var panel = Open();
            Assert.AreEqual("Three", CreatePageObject<ItemPage>(".item", index: 2).RootElement.Text);
            Assert.AreEqual("One", CreatePageObject<ItemPage>(typeof(ItemPage)).RootElement.Text);
            Assert.AreEqual("One", WaitFor(Items).Text);
            Assert.AreEqual("Two", WaitFor(By.XPath("li[2]"), panel.RootElement.FindElement(By.CssSelector(".items"))).Text);
            Assert.AreEqual(3, WaitFor(ExpectedConditions.VisibilityOfAllElementsLocatedBy(Items)).Count);
            Assert.AreEqual(3, WaitForAllElementsVisible(panel.RootElement, Items).Count);

            Assert.IsTrue(TryWaitFor(d => d.FindElement(Items), out var found));
            Assert.AreEqual("One", found.Text);
            var timeout = DefaultTimeout;
            try
            {
                DefaultTimeout = TimeSpan.FromSeconds(1);
                Assert.IsFalse(TryWaitFor(d => d.FindElement(By.CssSelector(".missing")), out var missing));
                Assert.IsNull(missing);
            }
            finally
            {
                DefaultTimeout = timeout;
            }

            Script.ExecuteScript("startLoading(300, 1500);");
            WaitForLoadingStart();
            WaitForLoadingStop();
            Assert.IsFalse(Driver.FindElement(By.CssSelector(".torvonix-loading-container")).Displayed);
            WaitForLoadingStart(rootElement: panel.RootElement);

            var first = Driver.CurrentWindowHandle;
            Driver.FindElement(By.Id("tab")).Click();
            Assert.IsTrue(WaitForBrowserTabOpen());
            Assert.AreEqual(1, Driver.WindowHandles.Count);
            Assert.AreEqual(first, Driver.CurrentWindowHandle);
        }

        [TestMethod]
        public void Themes_ChangeAndReadColors()
        {
            Open();
            CollectionAssert.AreEqual(new[] { "light", "dark" }, Config["general"]["supportedThemes"].Select(t => (string)t).ToArray());
            Assert.AreEqual(System.Drawing.Color.FromArgb(0x1e, 0x88, 0xe5).ToArgb(), GetThemeColor("primary-color").ToArgb());

            ChangeTheme("dark");
            Assert.AreEqual("dark", Driver.FindElement(By.TagName("body")).GetAttribute("data-theme"));
            StringAssert.EndsWith(Driver.FindElement(By.CssSelector("link[href*='/themes/']")).GetAttribute("href"), "/themes/dark.css");
            Assert.AreEqual(System.Drawing.Color.FromArgb(0x0d, 0x47, 0xa1).ToArgb(), GetThemeColor("primary-color").ToArgb());
            Assert.AreEqual("Color variable not found", Assert.ThrowsExactly<Exception>(() => GetThemeColor("no-such-color")).Message);
        }

        [TestMethod]
        public void TakeScreenshot_OneFilePerThemeTheSizeOfTheElement()
        {
            var panel = Open();
            var box = panel.WaitFor(By.CssSelector(".box"));
            var folder = TempFolder();
            var context = new SettingsContext(AssemblySetup.RunContext.Properties);
            TestContext = context;
            TakeScreenshot(box, "box");
            Assert.AreEqual(0, Directory.GetFiles(folder).Length);

            context.Properties["screenshotDocsPath"] = folder;
            TakeScreenshot(box, "box");
            CollectionAssert.AreEquivalent(new[] { "box.dark.png", "box.light.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).ToArray());
            using (var image = new System.Drawing.Bitmap(Path.Combine(folder, "box.dark.png")))
            {
                Assert.AreEqual(new System.Drawing.Size(120, 40), image.Size);
                Assert.AreEqual(System.Drawing.Color.FromArgb(0x0d, 0x47, 0xa1).ToArgb(), image.GetPixel(60, 20).ToArgb());
            }

            TakeScreenshot(CreatePageObject<PanelPage>(), "panel", false);
            Assert.IsTrue(File.Exists(Path.Combine(folder, "panel.png")));
        }

        [TestMethod]
        public void OnTestEnd_SavesScreenshotAndBrowserLogOfAFailedTest()
        {
            Open();
            Driver.Manage().Logs.GetLog(LogType.Browser);
            Script.ExecuteScript("console.error('first failure'); console.error('second failure');");
            var folder = TempFolder();
            var context = new SettingsContext(AssemblySetup.RunContext.Properties) { Outcome = UnitTestOutcome.Passed };
            context.Properties["screenshotPath"] = folder;
            TestContext = context;
            var buildNumber = Environment.GetEnvironmentVariable("BUILD_BUILDNUMBER");
            try
            {
                Environment.SetEnvironmentVariable("BUILD_BUILDNUMBER", null);
                Environment.SetEnvironmentVariable("Torvonix.logsPath", folder);
                OnTestEnd();
                Assert.AreEqual(0, Directory.GetFiles(folder).Length);

                context.Outcome = UnitTestOutcome.Failed;
                OnTestEnd();
                var guid = context.Properties["TorvonixTestLogGUID"];
                CollectionAssert.AreEquivalent(new[] { $"SettingsTest_{guid}.png", $"SettingsTest_{guid}.log" }, Directory.GetFiles(folder).Select(Path.GetFileName).ToArray());
                var log = File.ReadAllText(Path.Combine(folder, $"SettingsTest_{guid}.log"));
                Assert.AreEqual(2, log.Split("=============================================").Length - 1);
                StringAssert.Contains(log, "second failure");
                CollectionAssert.AreEquivalent(Directory.GetFiles(folder), context.ResultFiles);

                Environment.SetEnvironmentVariable("Torvonix.logsPath", null);
                Environment.SetEnvironmentVariable("TORVONIX_SCREENSHOTPATH", folder);
                Environment.SetEnvironmentVariable("Torvonix.BuildNumber", "1.2");
                context.Properties.Remove("screenshotPath");
                OnTestEnd();
                Assert.IsTrue(File.Exists(Path.Combine(folder, "1.2_SettingsTest.png")));
                Assert.AreEqual(3, Directory.GetFiles(folder).Length);
            }
            finally
            {
                Environment.SetEnvironmentVariable("Torvonix.logsPath", null);
                Environment.SetEnvironmentVariable("TORVONIX_SCREENSHOTPATH", null);
                Environment.SetEnvironmentVariable("Torvonix.BuildNumber", null);
                Environment.SetEnvironmentVariable("BUILD_BUILDNUMBER", buildNumber);
            }
        }

        [TestMethod]
        public void FunctionUtil_GetElementOrNull_ChildOrNull()
        {
            var panel = Open();
            Assert.AreEqual("One", FunctionUtil.GetElementOrNull(panel.RootElement, Items).Text);
            Assert.IsNull(FunctionUtil.GetElementOrNull(panel.RootElement, By.CssSelector(".missing")));
        }
    }
}
