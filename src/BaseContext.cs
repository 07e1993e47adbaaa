#region Usings
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OpenQA.Selenium;
#endregion
using System;
using System.Globalization;
using System.Reflection;
using System.Linq;

namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// Class made to set up all the BaseContext parameters
    /// </summary>
    public class BaseContext
    {
        /// <summary>
        /// The driver
        /// </summary>
        private static IWebDriver driver;

        /// <summary>
        /// Chrome location
        /// </summary>
        private static string chromeLocation;

        /// <summary>
        /// Flag to reuse web driver when having multiple test context classes
        /// </summary>
        public static bool ReuseWebDriver { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current mode is set to Debug.
        /// </summary>        
        public static bool Debug { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to run in headless mode.
        /// </summary>        
        public static bool Headless { get; private set; }

        /// <summary>
        /// Gets the size of the window.
        /// </summary>        
        public static string WindowSize { get; private set; }

        /// <summary>
        /// The driver location
        /// </summary>
        public static string DriverLocation { get; private set; }

        /// <summary>
        /// The browser
        /// </summary>
        public static string Browser { get; private set; }

        /// <summary>
        /// The user role
        /// </summary>
        public static string UserRole { get; private set; }

        /// <summary>
        /// The user name
        /// </summary>
        public static string UserName { get; private set; }

        /// <summary>
        /// The password
        /// </summary>
        public static string Password { get; private set; }

        /// <summary>
        /// The auxiliary username
        /// </summary>
        public static string AuxiliaryUserName { get; private set; }

        /// <summary>
        /// The auxiliary password
        /// </summary>
        public static string AuxiliaryUserPassword { get; private set; }

        /// <summary>
        /// Report server URL
        /// </summary>
        public static string ReportServerUrl { get; private set; }

        /// <summary>
        /// Returns the driver
        /// </summary>
        /// Gets the driver.
        /// <value>
        /// The driver.
        /// </value>
        public static IWebDriver Driver
        {
            get
            {
                if (driver == null)
                {
                    driver = DriverFactory.GetNewDriver(DriverLocation, Browser, null);
                }
                return driver;
            }
        }

        /// <summary>
        /// Initializes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        public static void BaseInit(TestContext context)
        {
            // fail if no parameters are set
            if (!context.Properties.Contains("websiteAdress"))
            {
                // Assert.Fail throws, so nothing below runs without settings.
                Assert.Fail("You need to specify test settings for a test run");
            }

            // test run parameters
            BaseTestClass.HostName = context.Properties["websiteAdress"].ToString();
            // websitePort, userName, password, reuseWebDriver, debug and culture are required; a
            // missing one throws.
            BaseTestClass.Port = int.Parse(context.Properties["websitePort"].ToString());
            UserName = context.Properties["userName"].ToString();
            Password = context.Properties["password"].ToString();

            // application parameters
            if (context.Properties.Contains("auxiliaryUserName"))
            {
                // A key present with a null value leaves the field null; NavigateToReportServer
                // then fails on Replace.
                AuxiliaryUserName = context.Properties["auxiliaryUserName"] != null ? context.Properties["auxiliaryUserName"].ToString() : null;
            }

            if (context.Properties.Contains("auxiliaryUserPassword"))
            {
                AuxiliaryUserPassword = context.Properties["auxiliaryUserPassword"] != null ? context.Properties["auxiliaryUserPassword"].ToString() : null;
            }

            // this has to be set before client configuration because config will try to cache
            // the servers config
            if (context.Properties.Contains("websiteUseSSL"))
            {
                // Only the text "true", ignoring case, turns SSL on.
                BaseTestClass.UseSsl = context.Properties["websiteUseSSL"].ToString().ToLowerInvariant() == "true";
            }

            Torvonix.LightBusinessObjects.Infrastructure.ClientConfigurationProvider.ConfigurationFactory =
                () =>
                {
                    var configuration = new Torvonix.LightBusinessObjects.Infrastructure.ClientConfiguration
                    {
                        HostAddress = $"{context.Properties["hostAdress"].ToString()}:{int.Parse(context.Properties["hostPort"].ToString())}",
                        ClientTenantName = context.Properties["clientTenantName"].ToString(),
                        IsUsingLoadBalancer = false,
                        UseSsl = false, // this sets it to false because we can't set it as /Torvonix/System/Configuration (API startup configs are ignored) USE BaseTestClass.UseSsl.
                    };
                    // User name and password are set by reflection, so the property names must
                    // match on ClientConfiguration.
                    configuration.GetType().GetProperty("UserName").SetValue(configuration, UserName);
                    configuration.GetType().GetProperty("Password").SetValue(configuration, Password);
                    return configuration;
                };

            // optional/default parameters
            ReuseWebDriver = bool.Parse(context.Properties["reuseWebDriver"].ToString());
            Debug = bool.Parse(context.Properties["debug"].ToString());
            // Missing headless means false and missing windowsize means 1366,768.
            Headless = bool.Parse(context.Properties["headless"] != null ? context.Properties["headless"].ToString() : "false");
            WindowSize = context.Properties["windowsize"] != null ? context.Properties["windowsize"].ToString() : "1366,768";
            ReportServerUrl = context.Properties["reportServerUrl"] != null ? context.Properties["reportServerUrl"].ToString() : null;
            UserRole = context.Properties.Contains("userRole") ? context.Properties["userRole"].ToString() : "Almost Admin";
            DriverLocation = context.Properties.Contains("driverLocation") ? context.Properties["driverLocation"].ToString() : null;
            // The browser name is upper-cased, so the CHROME comparison is case-insensitive.
            Browser = context.Properties.Contains("browser") ? context.Properties["browser"].ToString().ToUpper() : "CHROME";
            chromeLocation = context.Properties.Contains("chromeLocation") ? context.Properties["chromeLocation"].ToString() : null;

            if (Browser == "CHROME" && chromeLocation != null)
            {
                // A Chrome location replaces the driver location only for Chrome runs.
                DriverLocation = chromeLocation;
            }

            // Sets the default culture for threads created afterwards, affecting date and number
            // parsing in tests.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(context.Properties["culture"].ToString());

            // Loading this assembly makes its IAuthenticator implementation visible to
            // AuthenticatorType.
            Assembly.Load("Torvonix.Core.Shell.PageObjects");

            // Ensure the users and roles exist
            SetupUserAndRole();
        }

        /// <summary>
        /// Ends base context
        /// </summary>
        public static void BaseEnd()
        {
            if (driver != null)
            {
                driver.Quit();
                driver = null;
            }
        }

        /// <summary>
        /// Setups the user and role.
        /// </summary>
        private static void SetupUserAndRole()
        {
            // Role lookup failure is treated as absence, and a creation failure leaves role null
            // so the user is not assigned.
            Torvonix.Foundation.Security.Role role = null;
            try
            {
                // try to see if the role already exists
                role = new Foundation.BusinessOrchestration.SecurityManagement.InputObjects.GetRoleByNameInput
                {
                    Name = UserRole
                }.GetRoleByNameSync().Role;
            }
            catch
            {
                // if the role does not exists, create it
                try
                {
                    role = new Foundation.BusinessOrchestration.SecurityManagement.InputObjects.CreateRoleInput
                    {
                        Role = new Foundation.Security.Role { Name = UserRole }
                    }.CreateRoleSync().Role;
                }
                catch
                {
                    Console.WriteLine("Error while creating role '{0}'. Continuing...", UserRole);
                }
            }

            // get the user
            var user = new Foundation.BusinessOrchestration.SecurityManagement.InputObjects.GetUserByUserAccountInput { UserAccount = UserName }.GetUserByUserAccountSync().User;

            // The user is only added when missing from the role, so repeated runs do not add
            // duplicates.
            if (user.Roles.FirstOrDefault(r => r.Name == UserRole) == null && role != null)
            {
                role.Users.Add(user);
                // save
                try
                {
                    new Foundation.BusinessOrchestration.SecurityManagement.InputObjects.AddUsersToRoleInput
                    {
                        Role = role,
                        Users = new Foundation.Security.UserCollection { user }
                    }.AddUsersToRoleSync();
                }
                catch
                {
                    Console.WriteLine("Error while adding user '{0}' to role '{1}'. Continuing...", UserName, UserRole);
                }
            }
        }
    }
}
