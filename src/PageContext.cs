/*
 * Holds the settings used to locate a page object: a driver, a search scope, a parent element, a
 * locator, a wait mode, an index and a typed Content collection.
 */
using System.Collections.Generic;
using OpenQA.Selenium;

namespace Torvonix.Core.PageObjects
{
    public class PageContext<T> : IPageContext<T> where T : BasePageObject
    {
        public IWebDriver Driver { get; set; }

        public ISearchContext SearchContext { get; set; }

        public IWebElement ParentElement { get; set; }

        public By Locator { get; set; }

        /// <summary>
        ///   <see cref="WaitMode" />
        /// </summary>
        public WaitMode WaitMode { get; set; }

        public int Index { get; set; }

        public IEnumerable<T> Content { get; set; }
    }

    /// <summary>
    /// Non-generic shorthand that fixes T to BasePageObject.
    /// </summary>
    public class PageContext : PageContext<BasePageObject>
    {
    }
}
