/*
 * Declares a page context: the driver, search scope, locator, wait mode and index it carries, and
 * its typed content, where T is covariant.
 */
using System.Collections.Generic;
using OpenQA.Selenium;

namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// Page Context
    /// </summary>
    /// <typeparam name="T">Content type</typeparam>
    public interface IPageContext<out T>
    {
        IWebDriver Driver { get; set; }
        ISearchContext SearchContext { get; set; }

        By Locator { get; set; }

        /// <summary>
        /// Takes Always or Never.
        /// </summary>
        WaitMode WaitMode { get; set; }

        int Index { get; set; }

        /// <summary>
        /// Content
        /// </summary>
        IEnumerable<T> Content { get; }
    }
}
