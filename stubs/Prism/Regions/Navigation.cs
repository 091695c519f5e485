// Stand-in for Prism 6's navigation types (Prism is not served here): parameters, context, result
// and the interfaces views and view models implement to take part in navigation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads the "a=1&amp;b=2" query part of a navigation target.</summary>
        public NavigationParameters(string query)
        {
            if (string.IsNullOrEmpty(query)) return;
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                if (separator < 0)
                    Add(Uri.UnescapeDataString(pair), string.Empty);
                else
                    Add(Uri.UnescapeDataString(pair.Substring(0, separator)), Uri.UnescapeDataString(pair.Substring(separator + 1)));
            }
        }

        public object this[string key]
        {
            get
            {
                foreach (var entry in entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal)) return entry.Value;
                }
                return null;
            }
        }

        public int Count { get { return entries.Count; } }

        public IEnumerable<string> Keys
        {
            get
            {
                foreach (var entry in entries) yield return entry.Key;
            }
        }

        public void Add(string key, object value)
        {
            entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return entries.Exists(e => string.Equals(e.Key, key, StringComparison.Ordinal));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NavigationContext
    {
        /// <summary>
        /// This context is built from the region. Prism's takes the region navigation service and
        /// reaches the region through it.
        /// </summary>
        public NavigationContext(IRegion region, Uri uri, NavigationParameters navigationParameters)
        {
            Region = region;
            Uri = uri;
            Parameters = navigationParameters ?? new NavigationParameters();
            string query = uri == null ? null : GetQuery(uri);
            if (!string.IsNullOrEmpty(query))
            {
                foreach (var parameter in new NavigationParameters(query)) Parameters.Add(parameter.Key, parameter.Value);
            }
        }

        public IRegion Region { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationParameters Parameters { get; private set; }

        internal static string GetQuery(Uri uri)
        {
            string text = uri.IsAbsoluteUri ? uri.Query : uri.OriginalString;
            int index = text.IndexOf('?');
            return index < 0 ? null : text.Substring(index + 1);
        }

        internal static string GetTarget(Uri uri)
        {
            string text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            int index = text.IndexOf('?');
            if (index >= 0) text = text.Substring(0, index);
            return text.Trim('/');
        }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool? Result { get; private set; }

        public Exception Error { get; private set; }

        public NavigationContext Context { get; private set; }
    }
}
