// Stand-in for the system cookie store (Windows.Web.Http, Windows.Web.Http.Filters): one store for
// the whole process, as the system's is, kept in a System.Net.CookieContainer that matches hosts
// and paths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Windows.Web.Http
{
    public class HttpCookie
    {
        public HttpCookie(string name, string domain, string path)
        {
            Name = name;
            Domain = domain;
            Path = path;
        }

        public string Name { get; }
        public string Domain { get; }
        public string Path { get; }
        public string Value { get; set; }
    }

    public class HttpCookieManager
    {
        private static readonly CookieContainer Store = new CookieContainer();

        public void SetCookie(HttpCookie cookie)
        {
            Store.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
        }

        public IReadOnlyList<HttpCookie> GetCookies(Uri uri)
        {
            return Store.GetCookies(uri).Cast<Cookie>()
                .Select(c => new HttpCookie(c.Name, c.Domain, c.Path) { Value = c.Value })
                .ToList();
        }
    }
}

namespace Windows.Web.Http.Filters
{
    // Disposable like the system's filter; this one holds no handle, so Dispose releases nothing.
    public class HttpBaseProtocolFilter : IDisposable
    {
        public HttpCookieManager CookieManager { get; } = new HttpCookieManager();

        public void Dispose()
        {
        }
    }
}
