/*
 * Builds a Selenium WebDriver from a browser key, which must match one of the WebDriverBrowser
 * constants. For Chrome it takes the caller's options or new ones and adds a window size from
 * BaseContext, a fixed set of arguments and, when BaseContext asks for it, the headless flag.
 * After the driver starts, it reaches the driver's non-public command executor through reflection
 * and registers a log command there. Edge gets a default EdgeDriver. Any other key returns null.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Remote;

namespace Torvonix.Core.PageObjects
{
    using OpenQA.Selenium.Edge;

    public class DriverFactory
    {
        #region Public Methods

        /// <summary>
        /// The switch has no default branch and compares strings exactly, so a key such as "chrome"
        /// in lower case falls through and the method returns null.
        /// </summary>
        public static IWebDriver GetNewDriver(string driverLocation = null,
            string browser = WebDriverBrowser.GoogleChrome, ChromeOptions chromeOptions = null)
        {
            IWebDriver driver = null;

            switch (browser)
            {
                case WebDriverBrowser.GoogleChrome:
                {
                    // Options passed in by the caller are changed in place: every argument added
                    // below goes onto that same object, not onto a copy.
                    var options = chromeOptions ?? new ChromeOptions();

                    // BaseContext.WindowSize is inserted as it is, so "1920,1080" becomes
                    // --window-size=1920,1080. A null or blank value leaves the flag out.
                    if (!string.IsNullOrWhiteSpace(BaseContext.WindowSize))
                    {
                        var size = $"--window-size={BaseContext.WindowSize}";
                        options.AddArgument(size);
                    }

                    options.AddArgument("--start-maximized");
                    options.AddArgument("--no-sandbox");
                    options.AddArgument("--disable-browser-side-navigation");
                    options.AddArgument("--disable-gpu");

                    // Headless mode depends only on BaseContext.Headless; no parameter of this
                    // method controls it.
                    if (BaseContext.Headless)
                    {
                        options.AddArgument("--headless");
                    }

                    // driverLocation is the folder that holds the driver server.
                    driver = driverLocation != null ? new ChromeDriver(driverLocation, options) : new ChromeDriver(options);
                    // Selenium 3.141 has no W3C command for the browser log; chromedriver serves it here.
                    ((ICommandExecutor)typeof(RemoteWebDriver).GetProperty("CommandExecutor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(driver))
                        .CommandInfoRepository.TryAddCommand(DriverCommand.GetLog, new CommandInfo(CommandInfo.PostCommand, "/session/{sessionId}/se/log"));
                    break;
                }
                case WebDriverBrowser.MicrosoftEdge:
                {
                    // The Edge branch ignores driverLocation and chromeOptions and applies no
                    // window size or headless setting.
                    driver = new EdgeDriver();
                    break;
                }
            }

            return driver;
        }

        #endregion
    }

    /// <summary>
    /// The keys are string constants rather than an enum, because GetNewDriver uses them both as a
    /// default parameter value and as switch case labels.
    /// </summary>
    public class WebDriverBrowser
    {
        #region Public Fields

        public const string GoogleChrome = "CHROME";
        public const string MicrosoftEdge = "EDGE";

        #endregion
    }
}
