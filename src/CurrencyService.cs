/*
 * Fetches news for the currency in MainPage.defaultNewsCurrency by building a query URL from the
 * code in that string and downloading an RSS feed asynchronously. The feed is parsed into RssItem
 * objects that are passed to the caller's completion callback. Every callback is optional,
 * failures from the download, the parse or the completion callback itself go to onError, and
 * onFinally runs once per request on every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel.Syndication;
using System.Xml;

namespace Currencies
{
    public static class CurrencyService
    {
        /// <summary>
        /// The currency code is appended directly after the trailing colon to form the query.
        /// </summary>
        private static string NewsQueryUrl = "http://www.google.com/finance/company_news?output=rss&q=CURRENCY:";

        public static void GetCurrencyNews(Action<IEnumerable<RssItem>> onGetNewsCompleted = null, Action<Exception> onError = null,
                                   Action onFinally = null)
        {
            string currencyStr = MainPage.defaultNewsCurrency;
            // The code is the trimmed text after the first hyphen. For example, "Euro - EUR" has
            // its hyphen at index 5, Substring(6) gives " EUR", and Trim gives "EUR". A string
            // with no hyphen makes IndexOf return -1, so Substring(0) keeps the whole string.
            string fullNewsQueryUrl = NewsQueryUrl + currencyStr.Substring(currencyStr.IndexOf('-') + 1).Trim() ;
            GetRssItems(fullNewsQueryUrl, onGetNewsCompleted, onError, onFinally);
        }

        /// <summary>
        /// A new WebClient is created for each call, so concurrent requests do not share state.
        /// Results arrive only through the callbacks, never as a return value.
        /// </summary>
        private static void GetRssItems(string rssFeed, Action<IEnumerable<RssItem>> onGetRssItemsCompleted = null, Action<Exception> onError = null, Action onFinally = null)
        {
            WebClient webClient = new WebClient();
            // The handler is attached before OpenReadAsync starts the request, so the completion
            // event cannot be missed.
            webClient.OpenReadCompleted += (sender, e) =>
                                               {
                                                   try
                                                   {
                                                       if (e.Error != null)
                                                       {
                                                           if (onError != null)
                                                           {
                                                               onError(e.Error);
                                                           }
                                                           // Returning inside the try still runs the finally
                                                           // block, so onFinally fires after a download error
                                                           // as well.
                                                           return;
                                                       }

                                                       List<RssItem> rssItems = new List<RssItem>();

                                                       Stream feedStream = e.Result;
                                                       XmlReader reader = XmlReader.Create(feedStream);
                                                       // A parse error goes to onError, and onFinally still
                                                       // runs.
                                                       SyndicationFeed feed = SyndicationFeed.Load(reader);
                                                       // The reader and stream are closed once the feed has
                                                       // been loaded into memory, because the loop below
                                                       // reads only the parsed feed.
                                                       reader.Close();
                                                       feedStream.Close();

                                                       foreach (SyndicationItem item in feed.Items)
                                                       {
                                                           // Only the first link of each item is kept; the date
                                                           // is formatted with the current culture. A feed may
                                                           // leave out an item's title, summary or link.
                                                           RssItem i = new RssItem(item.Title != null ? item.Title.Text : "", item.Summary != null ? item.Summary.Text : "",
                                                                                   item.PublishDate.ToString(), item.Links.Count > 0 ? item.Links[0].Uri.AbsoluteUri : "");
                                                           rssItems.Add(i);
                                                       }

                                                       // An exception thrown by this callback is caught
                                                       // below and reported through onError as if parsing
                                                       // had failed.
                                                       if (onGetRssItemsCompleted != null)
                                                       {
                                                           onGetRssItemsCompleted(rssItems);
                                                       }
                                                   }
                                                   catch (Exception exception)
                                                   {
                                                       if (onError != null)
                                                       {
                                                           onError(exception);
                                                       }
                                                   }
                                                   finally
                                                   {
                                                       // This runs after success, after a reported error
                                                       // and after a caught exception alike.
                                                       if (onFinally != null)
                                                       {
                                                           onFinally();
                                                       }
                                                   }
                                               };
            // The call returns immediately, and the handler above does all of the work when the
            // download completes.
            webClient.OpenReadAsync(new Uri(rssFeed));
        }
    }
}
