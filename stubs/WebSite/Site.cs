// Stands in for the web application under test, which can't be had here: the pages that
// WebTest1Coded visits, on http://127.0.0.1:801/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace WebSite
{
    /// <summary>
    /// Serves the application's pages with sessions and form state, until stopped.
    /// </summary>
    public class Site
    {
        private static readonly HashSet<string> Pages = new HashSet<string>
        {
            "", "login_out_deal.aspx", "logo_Index.aspx", "login_main.aspx", "app_main.aspx",
            "app_main_headtab.aspx", "app_main_satus.aspx", "login_Info.aspx", "app_main_up.aspx",
        };

        private readonly HttpListener listener = new HttpListener();

        // The user of each live session by its id; empty for a session without one.
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        // Every __VIEWSTATE and __EVENTVALIDATION value that a page has held.
        private readonly HashSet<string> issued = new HashSet<string>();

        /// <summary>
        /// Starts the site and serves until the process is stopped.
        /// </summary>
        public static void Main()
        {
            new Site().Start();
            Console.WriteLine("Listening on http://127.0.0.1:801/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; requests are served on a thread of their own.
        /// </summary>
        public void Start()
        {
            this.listener.Prefixes.Add("http://127.0.0.1:801/");
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                this.Answer(context.Request, context.Response);
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string page = request.Url.AbsolutePath.TrimStart('/');
            NameValueCollection query = request.QueryString;
            string sid = query["driver_sid"];
            if (!Pages.Contains(page))
            {
                response.StatusCode = 404;
                return;
            }

            if (page == "login_out_deal.aspx")
            {
                this.sessions.Remove(sid ?? string.Empty);
                response.Redirect("/");
                return;
            }

            if (page.Length == 0 && !string.IsNullOrEmpty(query["user"]) && !string.IsNullOrEmpty(query["pwd"]))
            {
                sid = this.NewSession(query["user"]);
            }
            else if (sid == null || !this.sessions.ContainsKey(sid))
            {
                sid = this.NewSession(string.Empty);
            }

            string posted = string.Empty;
            if (request.HttpMethod == "POST")
            {
                NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (!this.issued.Contains(form["__VIEWSTATE"] ?? string.Empty) || !this.issued.Contains(form["__EVENTVALIDATION"] ?? string.Empty))
                {
                    response.StatusCode = 500;
                    return;
                }

                posted = "<p>" + WebUtility.HtmlEncode(form["XML_URL"]) + "</p>";
            }

            string html = "<html><head><meta charset=\"utf-8\"><title>用户登录</title></head><body>"
                + "<p>" + WebUtility.HtmlEncode(this.sessions[sid]) + "</p>" + posted + "<form method=\"post\">"
                + Hidden("driver_sid", sid) + Hidden("__VIEWSTATE", this.Issue()) + Hidden("__EVENTVALIDATION", this.Issue())
                + "</form></body></html>";
            byte[] body = Encoding.UTF8.GetBytes(html);
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static string Hidden(string name, string value)
        {
            return "<input type=\"hidden\" name=\"" + name + "\" value=\"" + WebUtility.HtmlEncode(value) + "\">";
        }

        private string NewSession(string user)
        {
            string sid = RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz0123456789", 24);
            this.sessions[sid] = user;
            return sid;
        }

        private string Issue()
        {
            string value = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            this.issued.Add(value);
            return value;
        }
    }
}
