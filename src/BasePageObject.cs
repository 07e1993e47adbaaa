/*
 * Gives Selenium page objects a base: each instance finds its root element from a page context
 * (driver, search context, locator, index, wait mode), then offers polling waits, clicks, moves
 * and factories for child page objects scoped to that root. The context constructor resolves the
 * search scope and calls UpdateRootElement, which finds the parent and root. When a lookup under
 * the root goes stale, the waits call UpdateRootElement again. Child objects are built through
 * Activator with a new PageContext whose search context defaults to this root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;

namespace Torvonix.Core.PageObjects
{
	public class BasePageObject
	{
		/// <summary>
		/// Static, so this one auto-property holds a single value for BasePageObject and every
		/// subclass that does not declare its own; the factories read "Selector" by reflection and
		/// pass it to By.CssSelector.
		/// </summary>
		public static string Selector { get; protected set; }

		public IPageContext<BasePageObject> PageContext { get; protected set; }
		/// <summary>
		/// Driver and WaitMode are stored on PageContext, so setting them here changes the context
		/// object that created this page object.
		/// </summary>
		public IWebDriver Driver
		{
			get => this.PageContext.Driver;
			protected set => this.PageContext.Driver = value;
		}

		public WaitMode WaitMode
		{
			get => this.PageContext.WaitMode;
			protected set => this.PageContext.WaitMode = value;
		}

		public IWebElement ParentElement { get; set; }
		public IWebElement RootElement { get; protected set; }
		public ISearchContext SearchContext { get; protected set; }
		/// <summary>
		/// Every overload without an explicit timeout waits up to these 60 seconds, and each call
		/// starts its own wait.
		/// </summary>
		public TimeSpan DefaultTimeout = new TimeSpan(0, 0, 60);

		/// <summary>
		/// The root lookup runs inside the constructor, so it finishes before any derived
		/// constructor body runs.
		/// </summary>
		public BasePageObject(IPageContext<BasePageObject> context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.PageContext = context;
			// A context without a search context falls back to the driver, so the root is looked
			// up across the whole page.
			this.SearchContext = this.PageContext.SearchContext ?? this.Driver;
			UpdateRootElement(this.SearchContext);
		}

		/// <summary>
		/// Requires PageContext to be convertible to IPageContext&lt;BasePageObject&gt;; otherwise
		/// the cast throws before the main constructor runs.
		/// </summary>
		public BasePageObject(PageContext context) : this((IPageContext<BasePageObject>)context) { }

		/// <summary>
		/// Wraps an element that is already found and does not call UpdateRootElement; the parent
		/// is resolved at once with XPath "..", and SearchContext stays null.
		/// </summary>
		public BasePageObject(IWebDriver driver, IWebElement rootElement)
		{
			this.PageContext = new PageContext
			{
				Driver = driver,
				WaitMode = WaitMode.Always,
				ParentElement = rootElement.FindElement(By.XPath(".."))
			};

			this.RootElement = rootElement;
		}

		/// <summary>
		/// Called with no argument, it searches from SearchContext and otherwise from
		/// ParentElement, which covers objects built from an existing element.
		/// </summary>
		public void UpdateRootElement(ISearchContext searchContext = null)
		{
			if (searchContext == null)
			{
				searchContext = this.SearchContext ?? this.ParentElement;
			}

			try
			{
				// A missing or stale parent is allowed and leaves ParentElement unchanged. Any other
				// exception is rethrown.
				this.ParentElement = searchContext.FindElement(By.XPath(".."));
			}
			catch (Exception ex)
			{
				if (!(ex is NoSuchElementException) && !(ex is StaleElementReferenceException))
				{
					throw ex;
				}
			}

			// Wait modes other than Always and Never leave RootElement unchanged.
			switch (this.WaitMode)
			{
				case WaitMode.Always:
					var waitForItemInScope = new WebDriverWait(this.Driver, this.DefaultTimeout);

					// An index of zero or less takes the first match.
					if (this.PageContext.Index <= 0)
					{
						this.RootElement = waitForItemInScope.Until(_ => searchContext.FindElement(this.PageContext.Locator));
					}
					else
					{
						// Polls until enough matches exist before indexing, e.g. Index 2 needs at
						// least three matches; the list is then queried again because it may have
						// changed between polls.
						waitForItemInScope.Until(_ => searchContext.FindElements(this.PageContext.Locator).Count > this.PageContext.Index);
						this.RootElement = waitForItemInScope.Until(_ => searchContext.FindElements(this.PageContext.Locator)[this.PageContext.Index]);
					}

					// Waits for loading containers inside the new root to finish, so callers get a
					// root that is no longer showing a loading container.
					this.WaitForLoadingStop();
				break;
				case WaitMode.Never:
					// No waiting: the root becomes null when nothing matches yet.
					this.RootElement = searchContext.FindElements(this.PageContext.Locator).FirstOrDefault<IWebElement>();
				break;
			}
		}

		public ReadOnlyCollection<IWebElement> WaitForElements(By selector, IWebElement root = null) => WaitForElements(selector, root, DefaultTimeout);

		public IWebElement WaitFor(By selector, IWebElement root = null) => WaitFor(selector, root, DefaultTimeout);

		public IWebElement WaitFor(By selector, TimeSpan timeout, IWebElement root = null) => WaitFor(selector, root, timeout);

		/// <summary>
		/// Searches under the explicit root, else RootElement, else the whole page. The lambda
		/// returns null for an empty list, so WebDriverWait keeps polling and ends with a timeout
		/// instead of returning an empty collection.
		/// </summary>
		public ReadOnlyCollection<IWebElement> WaitForElements(By selector, IWebElement root, TimeSpan timeout)
		{
			var wait = new WebDriverWait(this.Driver, timeout);
			wait.IgnoreExceptionTypes(typeof(StaleElementReferenceException));

			return wait.Until(_ =>
			{
				ReadOnlyCollection<IWebElement> elementList = null;
				try
				{
					if (root == null && this.RootElement == null)
					{
						elementList = this.Driver.FindElements(selector);
					}
					else
					{
						elementList = (root ?? this.RootElement).FindElements(selector);
					}
				}
				catch (StaleElementReferenceException)
				{
					// A stale root is refreshed so the next poll searches the current DOM; this
					// poll returns null.
					UpdateRootElement(this.SearchContext);
				}

				if (elementList == null || elementList.Count <= 0)
				{
					return null;
				}

				return elementList;
			});
		}

		/// <summary>
		/// Same scope order as WaitForElements. A missing element returns null, which makes
		/// WebDriverWait try again.
		/// </summary>
		public IWebElement WaitFor(By selector, IWebElement root, TimeSpan timeout)
		{
			var wait = new WebDriverWait(this.Driver, timeout);
			wait.IgnoreExceptionTypes(typeof(StaleElementReferenceException));

			return wait.Until(_ =>
			{
				IWebElement found = null;
				try
				{
					if (root == null && this.RootElement == null)
					{
						found = this.Driver.FindElement(selector);
					}
					else
					{
						found = (root ?? this.RootElement).FindElement(selector);
					}
				}
				catch (StaleElementReferenceException)
				{
					UpdateRootElement(this.SearchContext);
				}
				catch (NoSuchElementException)
				{
					// Do nothing. Try again in 500ms
				}

				return found;
			});
		}

		/// <summary>
		/// Searches with the given driver, but the wait itself is timed on this.Driver.
		/// </summary>
		public IWebElement WaitFor(By selector, IWebDriver webDriver)
		{
			if (webDriver == null)
			{
				throw new ArgumentNullException(string.Format("{0} should not be null", "webDriver"));
			}

			var wait = new WebDriverWait(this.Driver, this.DefaultTimeout);

			return wait.Until(_ => webDriver.FindElement(selector));
		}

		/// <summary>
		/// The condition is retried until it returns a non-null, non-false value or the timeout
		/// expires.
		/// </summary>
		public T WaitFor<T>(Func<IWebDriver, T> selector, TimeSpan timeout) => new WebDriverWait(this.Driver, timeout).Until(selector);

		public T WaitFor<T>(Func<IWebDriver, T> selector) => WaitFor(selector, DefaultTimeout);

		/// <summary>
		/// Defaults to this object's own locator, checked across the whole page through the driver
		/// rather than under the root.
		/// </summary>
		public void WaitForDisappear(By selector = null) => new WebDriverWait(this.Driver, this.DefaultTimeout).Until(ExpectedConditions.InvisibilityOfElementLocated(selector ?? this.PageContext.Locator));

		/// <summary>
		/// Succeeds at once when no loading container exists or the root is stale; otherwise every
		/// container must be displayed and have a non-empty size.
		/// </summary>
		public void WaitForLoadingStart(TimeSpan? time = null, IWebElement root = null) => new WebDriverWait(this.Driver, time ?? this.DefaultTimeout).Until(_ =>
					{
						ReadOnlyCollection<IWebElement> target;
						try
						{
							target = (root ?? this.RootElement).FindElements(By.CssSelector(".torvonix-loading-container"));
						}
						catch(StaleElementReferenceException)
						{
							return true;
						}
						if (target.Count == 0)
						{
							return true;
						}
						return target.All(el => {
							try
							{
								return el.Displayed && !el.Size.IsEmpty;
							}
							catch (StaleElementReferenceException)
							{
								return true;
							}
						});
					}
					);

		public void WaitForLoadingStop(TimeSpan? time = null, IWebElement root = null)
		{
			new WebDriverWait(this.Driver, time ?? this.DefaultTimeout).Until(_ =>
			{
				ReadOnlyCollection<IWebElement> target;
				try
				{
					target = (root ?? this.RootElement).FindElements(By.CssSelector(".torvonix-loading-container"));
				}
				catch (StaleElementReferenceException)
				{
					return true;
				}

				if (target.Count == 0)
				{
					return true;
				}
				return target.All(el => {
					try
					{
						// A hidden container counts as stopped; a displayed one counts only when
						// its size is empty. The wait therefore ends when every container is
						// hidden or zero-sized.
						return (el.Displayed) ? el.Displayed && el.Size.IsEmpty : true;
					}
					catch (StaleElementReferenceException)
					{
						return true;
					}
				});
			}
			);

			Thread.Sleep(100); // Avoid the elements to get unvalidated
		}

		/// <summary>
		/// Pass the URL read before the triggering action; a URL read here after the navigation has
		/// finished makes the wait look for a further change until it times out.
		/// </summary>
		public void WaitForPageChange(string previousUrl = null)
		{
			if (previousUrl == null)
			{
				previousUrl = this.Driver.Url;
			}

			new WebDriverWait(this.Driver, this.DefaultTimeout).Until(_ => this.Driver.Url != previousUrl);
		}

		/// <summary>
		/// Two waits in a row, presence and then clickability, so this can take up to twice
		/// DefaultTimeout.
		/// </summary>
		public IWebElement WaitForClickable(By selector, IWebElement root = null)
		{
			var element = WaitFor(selector, root);
			return this.WaitFor(ExpectedConditions.ElementToBeClickable(element));
		}

		public IWebElement WaitForClickable(IWebElement selector)
		{
			return this.WaitFor(ExpectedConditions.ElementToBeClickable(selector));
		}

		/// <summary>
		/// Returns the element on success and null on a visibility failure or any other error
		/// except an InvalidOperationException. The forced path runs a script click on the first
		/// match of selector when it is non-empty, otherwise on element.
		/// </summary>
		public static IWebElement Click(IWebDriver driver, IWebElement element, bool forceClickOnHiddenElement = false, string selector = "")
		{
			try
			{
				if (forceClickOnHiddenElement)
				{
					((IJavaScriptExecutor)driver).ExecuteScript("(arguments[0] ? document.querySelector(arguments[0]) : arguments[1]).click()", selector, element);
				}
				else
				{
					element.Click();
				}

				return element;
			}
			catch (ElementNotVisibleException)
			{
				return null;
			}
			catch (InvalidOperationException ex)
			{
				// Only this exact message switches to moving the pointer onto the element and
				// clicking there; other InvalidOperationExceptions propagate.
				if (ex.Message == "Element is obscured")
				{
					new Actions(driver).MoveToElement(element).Click().Perform();
					return element;
				}
				else
				{
					throw ex;
				}
			}
			catch
			{
				return null;
			}
		}

		public IWebElement Click(IWebElement element = null, bool forceClickOnHiddenElement = false, string selector = "")
		{
			// Forced clicks skip the clickability wait, since a hidden element is never reported
			// as clickable.
			element = forceClickOnHiddenElement ? element ?? this.RootElement : this.WaitForClickable(element ?? this.RootElement);
			// A null result from the static Click keeps the wait retrying, so failed clicks are
			// repeated until DefaultTimeout.
			return this.WaitFor<IWebElement>((driver) => Click(this.Driver, element, forceClickOnHiddenElement, selector));
		}

		public IWebElement Click(By selector, IWebElement root = null)
		{
			var element = WaitForClickable(selector, root);
			return Click(element);
		}

		public void MoveTo(IWebElement element = null, int offsetX = 0, int offsetY = 0)
		{
			Actions action = new Actions(this.Driver);
			action.MoveToElement(element ?? this.RootElement, offsetX, offsetY);
			action.Perform();

			// Waits for this object's root to be displayed, even when a different element was
			// passed in.
			new WebDriverWait(this.Driver, this.DefaultTimeout).Until(_ => { return this.RootElement.Displayed; });
		}

		/// <summary>
		/// Scrolls the window to absolute page coordinates, not relative to the root.
		/// </summary>
		public void MoveTo(int x, int y) => ((IJavaScriptExecutor)this.Driver).ExecuteScript(string.Format("window.scrollTo({0},{1});", x, y));

		/// <summary>
		/// type is only cast to T, which has no constraint here; type needs a constructor accepting
		/// a PageContext, and its locator comes from its static Selector.
		/// </summary>
		public T CreatePageObject<T>(Type type, ISearchContext searchContext = null, IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0)
		{
			return (T)Activator.CreateInstance(type,
			new PageContext
				{
					Index = index,
					Content = content,
					SearchContext = searchContext ?? this.RootElement,
					Driver = Driver,
					Locator = By.CssSelector((string)type.GetProperty("Selector").GetValue(null, null)),
					WaitMode = waitMode
				});
		}

		public T CreatePageObject<T>(Type type, string cssSelector, ISearchContext searchContext = null, IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject
		{
			return (T)Activator.CreateInstance(type,
			new PageContext
				{
					Index = index,
					SearchContext = searchContext ?? this.RootElement,
					Content = content,
					Driver = Driver,
					Locator = By.CssSelector(cssSelector),
					WaitMode = waitMode
				});
		}

		/// <summary>
		/// Passes a PageContext&lt;Y&gt;, so T must have a constructor that accepts that generic
		/// context type.
		/// </summary>
		public T CreatePageObject<T, Y>(string cssSelector, ISearchContext searchContext = null, IEnumerable<Y> content = null, WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject where Y : BasePageObject
		{
			return (T)Activator.CreateInstance(typeof(T),
			new PageContext<Y>
				{
					Index = index,
					SearchContext = searchContext ?? this.RootElement,
					Content = content,
					Driver = Driver,
					Locator = By.CssSelector(cssSelector),
					WaitMode = waitMode
				});
		}

		public T CreatePageObject<T>(string cssSelector, ISearchContext searchContext = null, IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject
		{
			return (T)Activator.CreateInstance(typeof(T), new PageContext
			{
				Index = index,
				SearchContext = searchContext ?? this.RootElement,
				Content = content,
				Driver = Driver,
				Locator = By.CssSelector(cssSelector),
				WaitMode = waitMode
			});
		}

		public T CreatePageObject<T>(By selector, ISearchContext searchContext = null, IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject
		{
			return (T)Activator.CreateInstance(typeof(T), new PageContext
			{
				Index = index,
				SearchContext = searchContext ?? this.RootElement,
				Content = content,
				Driver = Driver,
				Locator = selector,
				WaitMode = waitMode
			});
		}

		public T CreatePageObject<T>(ISearchContext searchContext, IEnumerable<BasePageObject> content = null, WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject => CreatePageObject<T>((string)typeof(T).GetProperty("Selector").GetValue(null, null), searchContext, content, waitMode, index);

		/// <summary>
		/// Resolves to the overload that reads T's Selector, with the search context defaulting to
		/// this root.
		/// </summary>
		public T CreatePageObject<T>(WaitMode waitMode = WaitMode.Always, int index = 0) where T : BasePageObject => CreatePageObject<T>(null, null, waitMode, index);

		/// <summary>
		/// Counts matches once and builds one object per index, e.g. three matches give indices 0,
		/// 1 and 2. Each object waits for its own index, so if matches disappear afterwards, the
		/// higher indices wait until they time out.
		/// </summary>
		public IEnumerable<T> CreatePageObjects<T>(By selector, ISearchContext searchContext = null) where T : BasePageObject
		{
			searchContext = searchContext ?? this.RootElement;
			var matchCount = searchContext.FindElements(selector).Count;
			var items = new List<T>(matchCount);

			for (int i = 0; i < matchCount; i++)
			{
				items.Add(CreatePageObject<T>(selector, searchContext, waitMode: WaitMode.Always, index: i));
			}

			return items;
		}

		public IEnumerable<T> CreatePageObjects<T>(ISearchContext searchContext = null) where T : BasePageObject => CreatePageObjects<T>(By.CssSelector((string)typeof(T).GetProperty("Selector").GetValue(null, null)), searchContext);

		/// <summary>
		/// A zero timeout makes this a single check; any exception, including the timeout, is
		/// reported as false.
		/// </summary>
		public bool ElementExistsInDom(IWebElement rootElement, By locator)
		{
			try
			{
				return WaitFor(locator, rootElement, TimeSpan.FromMilliseconds(0)) != null;
			}
			catch
			{
				return false;
			}
		}

		public bool ElementExistsInDom(By locator, IWebElement rootElement = null)
		{
			try
			{
				return WaitFor(locator, TimeSpan.FromMilliseconds(0), rootElement) != null;
			}
			catch
			{
				return false;
			}
		}

		public bool ElementExistsInDom(IWebElement rootElement, By locator, TimeSpan timeout)
		{
			try
			{
				return WaitFor(locator, rootElement, timeout) != null;
			}
			catch
			{
				return false;
			}
		}

		public bool ElementExistsInDom(By locator, TimeSpan timeout)
		{
			try
			{
				return WaitFor(locator, timeout) != null;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Checks only the first loading container under the root or the page; none found returns
		/// false.
		/// </summary>
		public bool IsLoading()
		{
			try
			{
				return WaitFor(By.CssSelector(".torvonix-loading-container"), TimeSpan.FromMilliseconds(0)).Displayed;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Builds an XPath string literal for text that may contain both quote kinds. The regex
		/// splits it into quote-free runs and single quote characters, e.g. a'b gives a, ', b and
		/// so concat('a',"'",'b').
		/// </summary>
		public string EscapeXPathText(string text)
		{
			Regex regex = new Regex("[^'\"]+|['\"]");

			var matches = regex.Matches(text);
			// With zero or one match the text is returned wrapped in single quotes; a lone single
			// quote is wrapped in double quotes.
			if (matches.Count <= 1)
			{
				return text == "'" ? "\"'\"" : string.Format("'{0}'", text);
			}

			var parts = new List<string>();
			foreach (Match match in matches)
			{
				if (match.Value == "'")
				{
					parts.Add("\"'\"");
				}
				else if (match.Value == "\"")
				{
					// A double quote is wrapped in single quotes, the mirror of the single-quote
					// case above.
					parts.Add("'\"'");
				}
				else
				{
					parts.Add("'" + match.Value + "'");
				}
			}

			return string.Format("concat({0})", string.Join(",", parts));
		}
	}
}
