#region Usings
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Torvonix.Foundation.BusinessOrchestration.ConfigurationManagement.InputObjects;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Internal;
using OpenQA.Selenium.Support.UI;
#endregion

namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// Class made to be the foundation of all automation tests
    /// </summary>
    public class BaseTestClass
    {
        /// <summary>
        /// Options for the navigation
        /// </summary>
        [Flags]
        public enum NavigateToOptions
        {
            /// <summary>
            /// Flag values combine bitwise; NavigateTo tests each bit separately, so new options
            /// must use distinct powers of two.
            /// </summary>
            None = 0,
            Maximize = 1,
            Authenticate = 2,
        }

        /// <summary>
        /// The default timeout
        /// </summary>
        public static TimeSpan DefaultTimeout = new TimeSpan(0, 0, 60);

        /// <summary>
        /// The driver
        /// </summary>
        private static IWebDriver _driver;

        /// <summary>
        /// The driver reuse
        /// </summary>
        private static IWebDriver _driverReuse;

        /// <summary>
        /// The authenticator type
        /// </summary>
        private static Type _authenticatorType;

        /// <summary>
        /// The lock
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// The hostname.
        /// </summary>
        private static string _hostName;

        /// <summary>
        /// The port of the AE.
        /// </summary>
        private static int _port;

        /// <summary>
        /// The configs json file
        /// </summary>
        private static JObject _config;

        /// <summary>
        /// Auxiliary config path for reports
        /// </summary>
        private const string reportServerConfigPath = "/Torvonix/System/Configuration/Reporting/Report Server/";

        /// <summary>
        /// The driver.
        /// </summary>
        /// Gets the driver.
        /// <value>
        /// The driver.
        /// </value>
        public static IWebDriver Driver
        {
            get
            {
                // Reuse applies only while no Chrome options are set; once a subclass sets
                // chromeOptions, a private driver is built so those options take effect.
                if (BaseContext.ReuseWebDriver && chromeOptions == null)
                {
                    // The shared driver is owned by BaseContext and is only closed by BaseEnd, not
                    // by Quit.
                    _driverReuse = BaseContext.Driver;
                    return _driverReuse;
                }
                else
                {
                    if (_driver == null)
                    {
                        // Double-checked creation under the lock so parallel callers build at most
                        // one driver.
                        lock (_lock)
                        {
                            if (_driver == null)
                            {
                                _driver = DriverFactory.GetNewDriver(BaseContext.DriverLocation, BaseContext.Browser, chromeOptions);
                            }
                        }
                    }
                    return _driver;
                }
            }
        }

        /// <summary>
        /// The CHROME options
        /// </summary>
        protected static ChromeOptions chromeOptions { get; set; }

        /// <summary>
        /// Get the current test context.
        /// </summary>
        /// Gets or sets the test context.
        /// <value>
        /// The test context.
        /// </value>
        public TestContext TestContext { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="context">Test context passed.</param>
        public static void Init(TestContext context)
        {
            // Any driver left from a previous class is closed so each class starts with a fresh
            // browser.
            Quit();
        }

        /// <summary>
        /// Gets the type of the authenticator.
        /// </summary>
        /// <value>
        /// The type of the authenticator.
        /// </value>
        public static Type AuthenticatorType
        {
            get
            {
                if (_authenticatorType == null)
                {
                    var baseType = typeof(IAuthenticator);

                    // Single throws when zero or more than one loaded type implements
                    // IAuthenticator, so exactly one implementation must be loaded; BaseInit loads
                    // the page objects assembly for this reason.
                    _authenticatorType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(s => s.GetTypes())
                        .Where(p => baseType.IsAssignableFrom(p) && !p.IsInterface)
                        .Single();
                }
                return _authenticatorType;
            }
        }

        /// <summary>
        /// Gets/sets the hostname
        /// </summary>
        public static string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        /// <summary>
        /// Gets/sets the port
        /// </summary>
        public static int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Gets the protocol
        /// </summary>
        public static string Protocol => UseSsl ? "https" : "http";

        /// <summary>
        /// Gets the config.
        /// </summary>
        /// <value>
        /// The config.
        /// </value>
        public JObject Config
        {
            get
            {
                // The configuration is downloaded once and cached for the process, so HostName,
                // Port and UseSsl must be set before first access.
                if (_config == null)
                {
                    UriBuilder builder = new UriBuilder(Protocol, HostName, Port, "config.json");
                    using (var client = new WebClient())
                    {
                        _config = JsonConvert.DeserializeObject<JObject>(client.DownloadString(builder.Uri));
                    }
                }

                return _config;
            }
        }

        /// <summary>
        /// Enabling or disabling SSL in the automation calls.
        /// </summary>
        public static bool UseSsl
        {
            get { return _useSsl; }
            set { _useSsl = value; }
        }

        /// <summary>
        /// Flag to enable/disable SSL.
        /// </summary>
        private static bool _useSsl = false;

        /// <summary>
        /// Quits the WebDriver.
        /// </summary>
        public static void Quit()
        {
            // Do not stop the driver if we are using a singleton driver
            if (_driver != null)
            {
                // Only the private driver is quit here; the shared one is only dropped from this
                // class.
                _driver.Quit();

                _driver = null;
                // Clearing the options lets the next Driver access fall back to the shared driver
                // when reuse is on.
                chromeOptions = null;
            }
            _driverReuse = null;
            _driver = null;
        }

        /// <summary>
        /// Run code at the end of a test
        /// </summary>
        public void OnTestEnd()
        {
            // Artifacts are collected only for tests that did not pass, and only when the matching
            // path setting is present.
            if (TestContext.CurrentTestOutcome != UnitTestOutcome.Passed)
            {
                if (propertyExists("screenshotPath"))
                {
                    var screenshot = ((ITakesScreenshot)Driver).GetScreenshot();
                    string filepath = generateResourceFilePath("png", "screenshotPath");
                    screenshot.SaveAsFile(filepath, ScreenshotImageFormat.Png);
                    TestContext.AddResultFile(filepath);
                    TestContext.WriteLine($"Screenshot: {filepath}");
                }

                if (propertyExists("logsPath"))
                {
                    // Browser log retrieval depends on the driver supporting log types; an empty
                    // log writes no file.
                    var logs = Driver.Manage().Logs.GetLog(LogType.Browser);
                    if (logs.Count > 0)
                    {
                        string filepath = generateResourceFilePath("log", "logsPath");
                        // Each entry becomes one separator-delimited block; backslashes are
                        // replaced by spaces in the message.
                        File.WriteAllLines(filepath, logs.Select(log => string.Join("\r\n", new string[]
                                    {
                                "=============================================",
                                $"TIMESTAMP: {log.Timestamp}",
                                $"LEVEL: {log.Level}",
                                "MESSAGE:",
                                log.Message.Replace("\\", " "),
                                    })));

                        TestContext.AddResultFile(filepath);
                        TestContext.WriteLine($"Log: {filepath}");
                    }
                }
            }
        }

        /// <summary>
        /// Create a page (when the type is known)
        /// </summary>
        /// <typeparam name="T">Type of the object to create.</typeparam>
        /// <param name="cssSelector">CSS Selector for this page object.</param>
        /// <param name="waitMode">Tells how the page should be waitited (Just Once completion / Always).</param>
        /// <param name="index">Index of the element in the actual window, the class should instantiate.</param>
        /// <param name="searchContext">Window to search in.</param>
        /// <returns>A new instance of the given type.</returns>
        protected static T CreatePageObject<T>(string cssSelector, WaitMode waitMode = WaitMode.Always, int index = 0, ISearchContext searchContext = null)
           where T : BasePageObject
        {
            return (T)Activator.CreateInstance(typeof(T),
                   new PageContext{
                       Driver = Driver,
                       SearchContext = searchContext ?? Driver,
                       Locator = By.CssSelector(cssSelector),
                       WaitMode = waitMode,
                       Index = index
                   });
        }

        /// <summary>
        /// Create a page (when the type is known)
        /// </summary>
        /// <typeparam name="T">Type of the object to create.</typeparam>
        /// <param name="waitMode">Tells how the page should be waited (Just Once completion / Always).</param>
        /// <param name="index">Index of the element in the actual window, the class should instantiate.</param>
        /// <param name="searchContext">Window to search in.</param>
        /// <returns>A new instance of the given type.</returns>
        protected static T CreatePageObject<T>(WaitMode waitMode = WaitMode.Always, int index = 0, ISearchContext searchContext = null)
           where T : BasePageObject
        {
            // The page type must declare a public static Selector property; otherwise GetProperty
            // returns null and the call throws.
            return CreatePageObject<T>((string)typeof(T).GetProperty("Selector").GetValue(null), waitMode, index, searchContext);
        }

        /// <summary>
        /// Create a page (when the type might not be known)
        /// </summary>
        /// <typeparam name="T">Type of the object to create.</typeparam>
        /// <param name="type">The object type to create.</param>
        /// <param name="searchContext">Window to search in.</param>
        /// <param name="content">Content of the page like input objects.</param>
        /// <param name="waitMode">Tells how the page should be waited (Just Once completion / Always).</param>
        /// <param name="index">Index of the element in the actual window, the class should instantiate.</param>
        /// <returns>A new instance of the given type.</returns>
        protected static T CreatePageObject<T>(Type type, ISearchContext searchContext = null, System.Collections.Generic.IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0)
        {
            // Unlike the other overloads, a null searchContext is passed through rather than
            // replaced by the driver.
            return (T)Activator.CreateInstance(type,
                   new PageContext{
                       Content = content,
                       SearchContext = searchContext,
                       Driver = Driver,
                       Locator = By.CssSelector((string)type.GetProperty("Selector").GetValue(null)),
                       WaitMode = waitMode,
                       Index = index
                   });
        }

        /// <summary>
        /// Goes to url path supplied. It will also try to Maximize and auth. Both are optional (NavigateToOptions).
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="query">The query.</param>
        protected static void NavigateTo(string path, NavigateToOptions mode = NavigateToOptions.Maximize | NavigateToOptions.Authenticate, string query = "")
        {
            // A headless browser has no screen to fill, so it keeps the configured window size.
            if ((mode & NavigateToOptions.Maximize) == NavigateToOptions.Maximize && !BaseContext.Headless)
            {
                Driver.Manage().Window.Maximize();
            }

            Driver.Navigate().GoToUrl(new UriBuilder(Protocol, HostName, Port, path, query).Uri);
            // In debug mode a jQuery hook logs failed AJAX requests to the browser console, which
            // OnTestEnd can then save; it needs jQuery on the page.
            if (BaseContext.Debug && Driver is IJavaScriptExecutor)
            {
                ((IJavaScriptExecutor)Driver).ExecuteScript("$(document).ajaxError(function( event, jqxhr, settings, thrownError ) {console.error('Error in request:'+ settings.url + ' data: ' + JSON.stringify(settings.data));});");
            }

            // Authentication runs after loading the URL, because the authenticator inspects the
            // loaded page.
            if ((mode & NavigateToOptions.Authenticate) == NavigateToOptions.Authenticate)
            {
                var authenticator = CreatePageObject<IAuthenticator>(AuthenticatorType);
                if (!authenticator.IsAuthenticated)
                {
                    authenticator.Authenticate();
                }
            }

            WaitForLoadingStop();
        }

        /// <summary>
        /// Goes to url path supplied with credentials passed.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="query">The query.</param>
        protected static void NavigateToWithCredentials(string path, string username, string password, string query = "")
        {
            // Navigation skips the default sign-in so the supplied credentials are used instead.
            NavigateTo(path, NavigateToOptions.None, query);
            var authenticator = CreatePageObject<IAuthenticator>(AuthenticatorType);
            if (!authenticator.IsAuthenticated)
            {
                authenticator.AuthenticateWithDifferentCredentials(username, password);
            }
            WaitForLoadingStop();
        }

        /// <summary>
        /// Navigates to report server using the URI in the defined config.
        /// </summary>
        protected static void NavigateToReportServer()
        {
            string reportServerUrl = BaseContext.ReportServerUrl;

            if (string.IsNullOrWhiteSpace(reportServerUrl))
            {
                // With no report URL in the run settings, it is read from the server
                // configuration.
                reportServerUrl = (string)new GetConfigByPathInput { Path = reportServerConfigPath }.GetConfigByPathSync().Config.Value;
            }

            string protocol = "";
            if (reportServerUrl.StartsWith("https://"))
            {
                protocol = "https://";
            }
            else if (reportServerUrl.StartsWith("http://"))
            {
                protocol = "http://";
            }

            // The domain prefix is removed because the name is embedded in the URL user-info part.
            string userName = BaseContext.AuxiliaryUserName.Replace("TORVONIX\\", "");
            string password = BaseContext.AuxiliaryUserPassword;
            string fullPath = reportServerUrl.Replace(protocol, "");

            Driver.Navigate().GoToUrl($"{protocol}{userName}:{password}@{fullPath}");
        }

        /// <summary>
        /// Refreshes the page and waits for loading
        /// </summary>
        protected static void Refresh()
        {
            Driver.Navigate().Refresh();
            WaitFor(ExpectedConditions.ElementIsVisible(By.CssSelector("torvonix-core-shell-shell")));
            WaitFor(ExpectedConditions.InvisibilityOfElementLocated(By.CssSelector(".torvonix-loading-container")));
        }

        /// <summary>
        /// Refreshes the page and waits for loading
        /// </summary>
        protected void WaitForRefreshToEnd()
        {
            // The loading overlay must first appear, then the shell, then the overlay must vanish;
            // waiting only for invisibility could pass before the refresh starts.
            WaitFor(ExpectedConditions.ElementIsVisible(By.CssSelector(".torvonix-loading-container")));
            WaitFor(ExpectedConditions.ElementIsVisible(By.CssSelector("torvonix-core-shell-shell")));
            WaitFor(ExpectedConditions.InvisibilityOfElementLocated(By.CssSelector(".torvonix-loading-container")));
        }

        /// <summary>
        /// Waits for the specific selector.
        /// </summary>
        /// <returns>When timeout was reached, it returns null, otherwise it will return an instance of a element.</returns>
        /// <param name="selector">Selector to wait for.</param>
        /// <param name="root">Root web element.</param>
        public static IWebElement WaitFor(By selector, ISearchContext root = null)
        {
            var wait = new WebDriverWait(Driver, DefaultTimeout);
            return wait.Until(_ =>
            {
                // FindElement throwing NotFound is ignored by WebDriverWait and retried until the
                // timeout, which then throws rather than returning null.
                return (root ?? Driver).FindElement(selector);
            });
        }

        /// <summary>
        /// Waits for a condition from Selenium that has returns an expected object.
        /// </summary>
        /// <typeparam name="T">Type of an object this condition should return.</typeparam>
        /// <param name="selector">Condition implemented using Selenium.</param>
        /// <returns>An object of the given type.</returns>
        public static T WaitFor<T>(Func<IWebDriver, T> selector)
        {
            var wait = new WebDriverWait(Driver, DefaultTimeout);
            return wait.Until(selector);
        }

        /// <summary>
        /// Waits for all elements to be visible.
        /// </summary>
        /// <returns>ReadOnlyCollection of IWebElement</returns>
        /// <param name="root">Root webElement.</param>
        /// <param name="selector">Selector to get the elements that will wait for.</param>
        public ReadOnlyCollection<IWebElement> WaitForAllElementsVisible(ISearchContext root, By selector)
        {
            return WaitFor(driver =>
            {
                ReadOnlyCollection<IWebElement> foundElements = root.FindElements(selector);
                if (foundElements.Count > 0)
                {
                    // The nested wait has its own full timeout inside each outer poll.
                    return WaitFor(ExpectedConditions.VisibilityOfAllElementsLocatedBy(foundElements));
                }
                else
                {
                    // Returning null keeps the outer wait polling until elements appear.
                    return null;
                }
            });
        }

        /// <summary>
        /// Tries the wait for.
        /// </summary>
        /// <typeparam name="T">Type of the object that is expected to return.</typeparam>
        /// <param name="selector">The selector.</param>
        /// <param name="result">The expected result.</param>
        /// <returns>Type of the object that was found.</returns>
        public static bool TryWaitFor<T>(Func<IWebDriver, T> selector, out T result)
        {
            try
            {
                // Any exception, including timeout, yields false with the default value instead of
                // failing the test.
                var wait = new WebDriverWait(Driver, DefaultTimeout);
                result = wait.Until(selector);
                return true;
            }
            catch
            {
                result = default(T);
                return false;
            }
        }

        /// <summary>
        /// Waits for loading stop.
        /// </summary>
        /// <param name="time">The time.</param>
        public static void WaitForLoadingStop(TimeSpan? time = null)
        {
            //needed so we wait for the loading icon to appear
            Thread.Sleep(250);
            // Short pauses around the wait give the indicator time to appear and the page time to
            // settle after it hides, so the wait does not pass too early.
            var wait = new WebDriverWait(Driver, time ?? DefaultTimeout);
            wait.Until(ExpectedConditions.InvisibilityOfElementLocated(By.CssSelector(".torvonix-loading-container")));
            Thread.Sleep(250);
        }

        /// <summary>
        /// Waits for the element with loading indicator to be displayed
        /// </summary>
        /// <param name="time">Time passed by user to wait for loading indicator</param>
        /// <param name="rootElement">Element that should display the loading indicator</param>
        public static void WaitForLoadingStart(TimeSpan? time = null, IWebElement rootElement = null)
        {
            By selector = By.CssSelector(".torvonix-loading-container");

            if (rootElement != null)
            {
                // With a root element, only presence under that element is awaited with the
                // default timeout, and the time argument is ignored.
                WaitFor(selector, rootElement);
            }
            else
            {
                var wait = new WebDriverWait(Driver, time ?? DefaultTimeout);
                wait.Until(ExpectedConditions.ElementIsVisible(selector));
            }
        }

        /// <summary>
        /// Automatically wait for the browser to open new window, and then close it.
        /// </summary>
        /// <param name="close">THe close.</param>
        /// <returns>Flag indicating that the new browser was open and closed.</returns>
        public bool WaitForBrowserTabOpen(bool close = true)
        {
            return WaitFor(driver =>
            {
                // The first handle is taken as the original window; extra ones are closed.
                var windows = Driver.WindowHandles;
                if (windows.Count > 1)
                {
                    if (close)
                    {
                        for (int i = 1; i < windows.Count; i++)
                        {
                            driver.SwitchTo().Window(windows.ElementAt(i)).Close();
                        }

                        driver.SwitchTo().Window(windows.ElementAt(0));
                    }

                    // Truthy results end the outer wait; false keeps polling until a second tab
                    // appears.
                    return WaitFor(driver2 => driver2.WindowHandles.Count == 1);
                }
                return false;
            });
        }

        /// <summary>
        /// Changes the theme.
        /// </summary>
        /// <param name="theme">The theme.</param>
        public void ChangeTheme(string theme)
        {
            var currentTheme = Driver.FindElement(By.TagName("body")).GetAttribute("data-theme");
            // The theme stylesheet is located by the current theme name in its href, so the name
            // must appear in the link URL.
            var originalHref = Driver.FindElement(By.CssSelector($"link[href*='/{currentTheme}.css']")).GetAttribute("href");

            ((IJavaScriptExecutor)Driver).ExecuteScript(@"
                document.body.setAttribute(""data-theme"", arguments[0]);
            ", theme);

            ((IJavaScriptExecutor)Driver).ExecuteScript(@"
                document.head.querySelector(arguments[0]).href = arguments[1]
            ", $"link[href*='/{currentTheme}.css']", originalHref.Replace(currentTheme, theme));

            // A fixed pause lets the new stylesheet load before screenshots or color reads.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Gets the color of the theme.
        /// </summary>
        /// <param name="name">The name.</param>
        public Color GetThemeColor(string name)
        {
            var script = "return window.getComputedStyle(document.body)" +
                       ".getPropertyValue('--' + arguments[0]);";
            // CSS custom properties are read as --name; a missing one gives an empty string.
            var colorRawValue = (string)((IJavaScriptExecutor)Driver).ExecuteScript(script, name);

            if (!string.IsNullOrEmpty(colorRawValue))
            {
                return ColorTranslator.FromHtml(colorRawValue);
            }

            throw new Exception("Color variable not found");
        }

        /// <summary>
        /// Takes the screenshot.
        /// </summary>
        /// <param name="targetElement">The target element.</param>
        /// <param name="name">The name.</param>
        /// <param name="allThemes">if set to <c>true</c> [all themes].</param>
        public void TakeScreenshot(BasePageObject targetElement, string name = null, bool allThemes = true) =>
            TakeScreenshot(targetElement.RootElement, name, allThemes);

        /// <summary>
        /// Takes the screenshot.
        /// </summary>
        /// <param name="targetElement">The target element.</param>
        /// <param name="name">The name.</param>
        /// <param name="allThemes">if set to <c>true</c> [all themes].</param>
        public void TakeScreenshot(IWebElement targetElement, string name = null, bool allThemes = true)
        {
            if (propertyExists("screenshotDocsPath"))
            {
                if (allThemes)
                {
                    // Each supported theme from the server config is applied in turn, and the last
                    // one stays active afterwards.
                    foreach (var supportedTheme in Config["general"]["supportedThemes"])
                    {
                        string theme = (string)supportedTheme;
                        ChangeTheme(theme);

                        takeScreenshot(targetElement, generateResourceFilePath("png", "screenshotDocsPath", generateResourceFileName(name, theme)));
                    }
                }
                else
                {
                    takeScreenshot(targetElement, generateResourceFilePath("png", "screenshotDocsPath", name));
                }
            }
        }

        /// <summary>
        /// Takes the screenshot.
        /// </summary>
        /// <param name="targetElement">The target element.</param>
        /// <param name="targetFilePath">The target file path.</param>
        private void takeScreenshot(IWebElement targetElement, string targetFilePath)
        {
            Thread.Sleep(500);

            // Zero-size elements cannot be cropped, so the search moves up to the first ancestor
            // with area.
            while (targetElement != null && (targetElement.Size.Width == 0 || targetElement.Size.Height == 0))
            {
                targetElement = targetElement.FindElement(By.XPath(".."));
            }

            // if this is commented, the current tooltip for the fonr-awesome may be open, so it can be captured on screenshot
            Actions actions = new Actions(Driver);
            // The pointer is moved onto the element, so hover styles or tooltips may appear in the
            // capture.
            actions.MoveToElement(targetElement);
            actions.Perform();

            // The bitmap needs its stream open for as long as it is used.
            using (var fullScreenshotStream = new MemoryStream(((ITakesScreenshot)Driver).GetScreenshot().AsByteArray))
            using (var fullImage = new Bitmap(fullScreenshotStream))
            {
                // Cropping uses viewport coordinates, as the screenshot shows the viewport; a
                // rectangle outside the image makes Clone throw.
                var location = ((ILocatable)targetElement).Coordinates.LocationInViewport;
                using (Bitmap targetImage = fullImage.Clone(
                    new Rectangle(location.X, location.Y, targetElement.Size.Width, targetElement.Size.Height),
                    fullImage.PixelFormat))
                {
                    targetImage.Save(targetFilePath, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Generates the file path for the resource file to be used by the TestRun
        /// </summary>
        /// <param name="extension">Extension of the file generated.</param>
        /// <param name="contextPathProperty">Context path of the generated file.</param>
        /// <param name="fileName">File name of the generated file.</param>
        /// <returns>System path of the file.</returns>
        private string generateResourceFilePath(string extension, string contextPathProperty = null, string fileName = null)
        {
            string path = generateResourcePath(contextPathProperty);
            // Creating the folder first lets a configured path that does not exist yet still work.
            Directory.CreateDirectory(path);

            fileName = generateResourceFileName(fileName, extension);

            return Path.Combine(path, fileName);
        }

        /// <summary>
        /// Generates the resource path.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>The path of the resource.</returns>
        private string generateResourcePath(string property = null)
        {
            string path = Path.GetTempPath();
            if (property != null)
            {
                // A missing property falls back to the temp folder.
                path = getProperty(property) ?? path;
            }
            return path;
        }

        /// <summary>
        /// Generates the name of the resource file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extension">The extension.</param>
        /// <returns>The file name for the resource.</returns>
        private string generateResourceFileName(string fileName, string extension)
        {
            //generate automatically if none were supplied
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return $"{fileName}.{extension}";
            }

            fileName = string.Empty;

            //Base context does not contain this. Therefore, custom env variable will have preference (if defined).
            var buildNumber = Environment.GetEnvironmentVariable("Torvonix.BuildNumber");
            // The Torvonix variable overrides the build number from the pipeline.
            if (buildNumber == null)
            {
                //Check the build number on the runnig machine environment
                buildNumber = Environment.GetEnvironmentVariable("BUILD_BUILDNUMBER");
            }

            if (buildNumber != null)
            {
                // For example, build "1.2" and test "Login" give "1.2_Login.png"; repeated
                // captures in one test share this name and overwrite.
                fileName = $"{buildNumber}_{TestContext.TestName}.{extension}";
            }
            else
            {
                //check if GUID was already generated
                if (!TestContext.Properties.Contains("TorvonixTestLogGUID"))
                {
                    // The GUID is stored in the test properties so the screenshot and log of one
                    // test share a suffix.
                    TestContext.Properties["TorvonixTestLogGUID"] = Guid.NewGuid().ToString();
                }

                fileName = $"{TestContext.TestName}_{TestContext.Properties["TorvonixTestLogGUID"].ToString()}.{extension}";
            }

            return fileName;
        }

        /// <summary>
        /// Confirm if the property exist.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>A flag indicating if it exists.</returns>
        private bool propertyExists(string propertyName)
        {
            return !string.IsNullOrWhiteSpace(getProperty(propertyName));
        }

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Value of the property.</returns>
        private string getProperty(string propertyName)
        {
            string property = null;

            //tfs run properties
            if (TestContext.Properties.Contains(propertyName))
            {
                // Lookup order is test run property, then Torvonix.name variable, then TORVONIX_NAME
                // in upper case; blank values fall through.
                property = TestContext.Properties[propertyName].ToString();
            }

            //env variable
            if (string.IsNullOrWhiteSpace(property) && Environment.GetEnvironmentVariable($"Torvonix.{propertyName}") != null)
            {
                property = Environment.GetEnvironmentVariable($"Torvonix.{propertyName}");
            }

            //env variable snakecase
            if (string.IsNullOrWhiteSpace(property) && Environment.GetEnvironmentVariable($"Torvonix_{propertyName}".ToUpper()) != null)
            {
                property = Environment.GetEnvironmentVariable($"Torvonix_{propertyName}".ToUpper());
            }

            return property;
        }
    }
}
