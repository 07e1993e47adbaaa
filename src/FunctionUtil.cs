namespace Torvonix.Core.PageObjects
{
    using OpenQA.Selenium;

    /// <summary>
    /// FindElement throws when nothing matches; this turns that one case into null.
    /// </summary>
    public class FunctionUtil
    {
        /// <summary>
        ///   Tries to find the target element on the given element. If it doesn't
        ///   find the element, it returns null.
        /// </summary>
        /// <param name="element"> The element containing the target element </param>
        /// <param name="by"> Locator to the target element </param>
        /// <returns> Target element, if the element was found, or null if not </returns>
        public static IWebElement GetElementOrNull(IWebElement element, By by)
        {
            try
            {
                // Only NoSuchElementException is caught; a stale parent element or a null locator
                // still throws.
                return element.FindElement(by);
            }
            catch (NoSuchElementException)
            {
                return null;
            }
        }
    }
}
