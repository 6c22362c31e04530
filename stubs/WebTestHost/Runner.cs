// Stands in for the IDE's web test runner, which can't be had here: runs each web test of
// TestDemo once per row of a CSV file that stands in for its data source's table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.WebTesting;

namespace WebTestHost
{
    /// <summary>
    /// The outcome of one request of one iteration.
    /// </summary>
    public class RequestResult
    {
        /// <summary>
        /// The data row, from 1.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// The request's number in its iteration, from 1.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// GET or POST.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// The URL as sent, with its query.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The response; null when the request could not be sent.
        /// </summary>
        public WebTestResponse Response { get; set; }

        /// <summary>
        /// Whether the request passed.
        /// </summary>
        public bool Passed { get; set; }

        /// <summary>
        /// Why it failed.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();
    }

    /// <summary>
    /// Runs web tests as the IDE does, but honours no think times and fetches no dependent requests.
    /// </summary>
    public static class Runner
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Runs the web tests over the CSV file named first, prints each request's outcome, and
        /// exits 0 when all passed.
        /// </summary>
        public static int Main(string[] args)
        {
            List<RequestResult> results = Run(args[0]);
            foreach (RequestResult result in results)
            {
                Console.WriteLine("row " + result.Row + ", request " + result.Number + ": " + result.Method + " " + result.Url
                    + " -> " + (result.Response == null ? "not sent" : result.Response.StatusCode + " " + result.Response.ResponseUri)
                    + (result.Passed ? " Passed" : " Failed " + string.Join(" ", result.Messages)));
            }

            int passed = results.Count(r => r.Passed);
            Console.WriteLine(passed + " passed, " + (results.Count - passed) + " failed");
            return passed == results.Count ? 0 : 1;
        }

        /// <summary>
        /// Runs each web test of TestDemo once per row of the CSV file, in order, and returns the
        /// outcome of every request.
        /// </summary>
        public static List<RequestResult> Run(string csvPath)
        {
            string[] lines = File.ReadAllLines(csvPath).Where(l => l.Length > 0).ToArray();
            List<string> columns = lines[0].Split(',').ToList();
            List<RequestResult> results = new List<RequestResult>();
            foreach (Type type in Assembly.Load("TestDemo").GetTypes().Where(t => t.IsSubclassOf(typeof(WebTest)) && !t.IsAbstract))
            {
                DataSourceAttribute source = type.GetCustomAttribute<DataSourceAttribute>();
                for (int row = 1; row < lines.Length; row++)
                {
                    string[] values = lines[row].Split(',');
                    WebTest test = (WebTest)Activator.CreateInstance(type);
                    foreach (DataBindingAttribute binding in type.GetCustomAttributes<DataBindingAttribute>())
                    {
                        if (binding.DataSourceName == source.Name && binding.TableName == source.TableName)
                        {
                            test.Context[binding.ContextVariableName] = values[columns.IndexOf(binding.ColumnName)];
                        }
                    }

                    IEnumerator<WebTestRequest> requests = test.GetRequestEnumerator();
                    int number = 0;
                    while (requests.MoveNext())
                    {
                        RequestResult result = new RequestResult { Row = row, Number = ++number };
                        Execute(test, requests.Current, result);
                        result.Passed = result.Messages.Count == 0;
                        results.Add(result);
                    }
                }
            }

            return results;
        }

        private static void Execute(WebTest test, WebTestRequest request, RequestResult result)
        {
            result.Method = request.Body == null ? "GET" : "POST";
            result.Url = request.Url;
            WebTestResponse response;
            try
            {
                string query = Encode(test, request.QueryStringParameters);
                result.Url += query.Length == 0 ? string.Empty : "?" + query;
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(result.Method), result.Url);
                if (request.Body != null)
                {
                    message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(Encode(test, request.Body.FormPostParameters)));
                }

                foreach (WebTestRequestHeader header in request.Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Name, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.TryAddWithoutValidation(header.Name, header.Value);
                    }
                }

                using (HttpResponseMessage answer = Client.Send(message))
                {
                    response = new WebTestResponse((int)answer.StatusCode, answer.RequestMessage.RequestUri.ToString(), answer.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception e)
            {
                result.Messages.Add(e.Message);
                return;
            }

            result.Response = response;
            int expected = request.ExpectedHttpStatusCode;
            if (expected != 0 ? response.StatusCode != expected : response.StatusCode >= 400)
            {
                result.Messages.Add("Status " + response.StatusCode + (expected != 0 ? ", expected " + expected : string.Empty) + ".");
            }

            if (request.ExtractValuesHandlers != null)
            {
                foreach (EventHandler<ExtractionEventArgs> handler in request.ExtractValuesHandlers.GetInvocationList())
                {
                    ExtractionEventArgs e = new ExtractionEventArgs(test, request, response);
                    handler(test, e);
                    if (!e.Success)
                    {
                        result.Messages.Add(e.Message);
                    }
                }
            }

            if (test.ValidateResponseHandlers != null)
            {
                foreach (EventHandler<ValidationEventArgs> handler in test.ValidateResponseHandlers.GetInvocationList())
                {
                    ValidationEventArgs e = new ValidationEventArgs(test, request, response);
                    handler(test, e);
                    if (!e.IsValid)
                    {
                        result.Messages.Add(e.Message);
                    }
                }
            }
        }

        // Joins the parameters as name=value pairs, with each {{name}} filled from the context.
        private static string Encode(WebTest test, List<WebTestParameter> parameters)
        {
            return string.Join("&", parameters.Select(p =>
            {
                string value = Regex.Replace(p.Value, "\\{\\{(.+?)\\}\\}", m =>
                {
                    object bound;
                    if (!test.Context.TryGetValue(m.Groups[1].Value, out bound))
                    {
                        throw new KeyNotFoundException("The context holds no value named '" + m.Groups[1].Value + "'.");
                    }

                    return bound.ToString();
                });
                return p.Name + "=" + (p.UrlEncode ? WebUtility.UrlEncode(value) : value);
            }));
        }
    }
}
