// Stand-in for the platform's shell page-objects assembly: its one IAuthenticator signs in on the
// sign-in form of the web stand-in (../web).
using OpenQA.Selenium;
using Torvonix.Core.PageObjects;

namespace Torvonix.Core.Shell.PageObjects
{
    /// <summary>
    /// The page body, with the sign-in form or, once signed in, the shell.
    /// </summary>
    public class ShellLoginPage : BasePageObject, IAuthenticator
    {
        public static new string Selector { get; } = "body";

        public ShellLoginPage(PageContext context) : base(context)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the shell shows a signed-in user.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                var shell = this.RootElement.FindElements(By.CssSelector("torvonix-core-shell-shell"));
                return shell.Count > 0 && shell[0].Displayed;
            }
        }

        public void Authenticate() => AuthenticateWithDifferentCredentials(BaseContext.UserName, BaseContext.Password);

        public void AuthenticateWithDifferentCredentials(string username, string password)
        {
            var userName = this.WaitFor(By.CssSelector(".login-form [name=username]"));
            userName.Clear();
            userName.SendKeys(username ?? "");
            var passwordBox = this.WaitFor(By.CssSelector(".login-form [name=password]"));
            passwordBox.Clear();
            passwordBox.SendKeys(password ?? "");
            this.Click(By.CssSelector(".login-form [type=submit]"));
        }
    }
}
