// Stands in for the web test framework, which can't be had here: only the members that TestDemo
// and its web test runner use.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.TestTools.WebTesting
{
    /// <summary>
    /// A coded web test: the requests of one iteration, and the values they share.
    /// </summary>
    public abstract class WebTest
    {
        /// <summary>
        /// Raised by whatever runs the test, once for each response.
        /// </summary>
        public event EventHandler<ValidationEventArgs> ValidateResponse;

        /// <summary>
        /// Whether credentials go with the first request.
        /// </summary>
        public bool PreAuthenticate { get; set; }

        /// <summary>
        /// The test's values by name.
        /// </summary>
        public WebTestContext Context { get; } = new WebTestContext();

        /// <summary>
        /// The handlers of ValidateResponse, for the runner to raise.
        /// </summary>
        internal EventHandler<ValidationEventArgs> ValidateResponseHandlers
        {
            get { return this.ValidateResponse; }
        }

        /// <summary>
        /// Yields the requests of one iteration, one at a time.
        /// </summary>
        public abstract IEnumerator<WebTestRequest> GetRequestEnumerator();
    }

    /// <summary>
    /// The values of one web test iteration, by name.
    /// </summary>
    public class WebTestContext : Dictionary<string, object>
    {
    }

    /// <summary>
    /// One request of a web test, with what its response is expected to be.
    /// </summary>
    public class WebTestRequest
    {
        /// <summary>
        /// Makes a request for the given URL.
        /// </summary>
        public WebTestRequest(string url)
        {
            this.Url = url;
        }

        /// <summary>
        /// Raised with the response, for extraction rules.
        /// </summary>
        public event EventHandler<ExtractionEventArgs> ExtractValues;

        /// <summary>
        /// The URL, without its query string.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The headers sent with the request.
        /// </summary>
        public List<WebTestRequestHeader> Headers { get; } = new List<WebTestRequestHeader>();

        /// <summary>
        /// The query string parameters, in order.
        /// </summary>
        public QueryStringParameterCollection QueryStringParameters { get; } = new QueryStringParameterCollection();

        /// <summary>
        /// The pause in seconds before the request, in runs that honour think times.
        /// </summary>
        public int ThinkTime { get; set; }

        /// <summary>
        /// Whether the resources that the page references are fetched too.
        /// </summary>
        public bool ParseDependentRequests { get; set; }

        /// <summary>
        /// The URL that is expected to answer, after redirects.
        /// </summary>
        public string ExpectedResponseUrl { get; set; }

        /// <summary>
        /// The expected status code; 0 when not set.
        /// </summary>
        public int ExpectedHttpStatusCode { get; set; }

        /// <summary>
        /// The form body; a request with one is a POST.
        /// </summary>
        public FormPostHttpBody Body { get; set; }

        /// <summary>
        /// The handlers of ExtractValues, for the runner to raise.
        /// </summary>
        internal EventHandler<ExtractionEventArgs> ExtractValuesHandlers
        {
            get { return this.ExtractValues; }
        }
    }

    /// <summary>
    /// A header of a request.
    /// </summary>
    public class WebTestRequestHeader
    {
        /// <summary>
        /// Makes a header with the given name and value.
        /// </summary>
        public WebTestRequestHeader(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// The header's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The header's value.
        /// </summary>
        public string Value { get; }
    }

    /// <summary>
    /// A query string or form parameter.
    /// </summary>
    public class WebTestParameter
    {
        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The parameter's value, which may hold {{name}} placeholders.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Whether the value is URL-encoded when sent.
        /// </summary>
        public bool UrlEncode { get; set; }
    }

    /// <summary>
    /// The query string parameters of a request, in order.
    /// </summary>
    public class QueryStringParameterCollection : List<WebTestParameter>
    {
        /// <summary>
        /// Adds a parameter; its value is URL-encoded when sent only if urlEncode is set.
        /// </summary>
        public void Add(string name, string value, bool recordedValueIsUrlEncoded, bool urlEncode)
        {
            this.Add(new WebTestParameter { Name = name, Value = value, UrlEncode = urlEncode });
        }
    }

    /// <summary>
    /// The fields of a form post, in order, a repeated name kept each time.
    /// </summary>
    public class FormPostParameterCollection : List<WebTestParameter>
    {
        /// <summary>
        /// Adds a field; form fields are always sent URL-encoded.
        /// </summary>
        public void Add(string name, string value)
        {
            this.Add(new WebTestParameter { Name = name, Value = value, UrlEncode = true });
        }
    }

    /// <summary>
    /// A body of form fields, sent as application/x-www-form-urlencoded.
    /// </summary>
    public class FormPostHttpBody
    {
        /// <summary>
        /// The form's fields.
        /// </summary>
        public FormPostParameterCollection FormPostParameters { get; } = new FormPostParameterCollection();
    }

    /// <summary>
    /// The answer to a request.
    /// </summary>
    public class WebTestResponse
    {
        /// <summary>
        /// Makes a response.
        /// </summary>
        public WebTestResponse(int statusCode, string responseUri, string bodyString)
        {
            this.StatusCode = statusCode;
            this.ResponseUri = responseUri;
            this.BodyString = bodyString;
        }

        /// <summary>
        /// The status code.
        /// </summary>
        public int StatusCode { get; }

        /// <summary>
        /// The URL that answered, after redirects.
        /// </summary>
        public string ResponseUri { get; }

        /// <summary>
        /// The body as a string.
        /// </summary>
        public string BodyString { get; }
    }

    /// <summary>
    /// What a rule works on: the running test, the request that was sent, and its response.
    /// </summary>
    public abstract class RuleEventArgs : EventArgs
    {
        /// <summary>
        /// Keeps what the rule works on.
        /// </summary>
        protected RuleEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
        {
            this.WebTest = webTest;
            this.Request = request;
            this.Response = response;
        }

        /// <summary>
        /// The running test.
        /// </summary>
        public WebTest WebTest { get; }

        /// <summary>
        /// The request that was sent.
        /// </summary>
        public WebTestRequest Request { get; }

        /// <summary>
        /// Its response.
        /// </summary>
        public WebTestResponse Response { get; }

        /// <summary>
        /// Why the rule failed.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// What an extraction rule works on, and whether it succeeded.
    /// </summary>
    public class ExtractionEventArgs : RuleEventArgs
    {
        /// <summary>
        /// Makes the arguments for one response.
        /// </summary>
        public ExtractionEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
            : base(webTest, request, response)
        {
            this.Success = true;
        }

        /// <summary>
        /// Whether the extraction succeeded.
        /// </summary>
        public bool Success { get; set; }
    }

    /// <summary>
    /// What a validation rule works on, and whether the response is valid.
    /// </summary>
    public class ValidationEventArgs : RuleEventArgs
    {
        /// <summary>
        /// Makes the arguments for one response.
        /// </summary>
        public ValidationEventArgs(WebTest webTest, WebTestRequest request, WebTestResponse response)
            : base(webTest, request, response)
        {
            this.IsValid = true;
        }

        /// <summary>
        /// Whether the response is valid.
        /// </summary>
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// How the rows of a data source are taken.
    /// </summary>
    public enum DataBindingAccessMethod
    {
        /// <summary>
        /// One row an iteration, in order.
        /// </summary>
        Sequential
    }

    /// <summary>
    /// Names a data source of a web test.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DataSourceAttribute : Attribute
    {
        /// <summary>
        /// Keeps what it is given.
        /// </summary>
        public DataSourceAttribute(string name, string connectionString, DataBindingAccessMethod accessMethod, string tableName)
        {
            this.Name = name;
            this.ConnectionString = connectionString;
            this.AccessMethod = accessMethod;
            this.TableName = tableName;
        }

        /// <summary>
        /// The data source's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Where the data lies.
        /// </summary>
        public string ConnectionString { get; }

        /// <summary>
        /// How its rows are taken.
        /// </summary>
        public DataBindingAccessMethod AccessMethod { get; }

        /// <summary>
        /// The table whose rows drive the iterations.
        /// </summary>
        public string TableName { get; }
    }

    /// <summary>
    /// Binds a column of a data source to a context value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DataBindingAttribute : Attribute
    {
        /// <summary>
        /// Keeps what it is given.
        /// </summary>
        public DataBindingAttribute(string dataSourceName, string tableName, string columnName, string contextVariableName)
        {
            this.DataSourceName = dataSourceName;
            this.TableName = tableName;
            this.ColumnName = columnName;
            this.ContextVariableName = contextVariableName;
        }

        /// <summary>
        /// The data source's name.
        /// </summary>
        public string DataSourceName { get; }

        /// <summary>
        /// The table's name.
        /// </summary>
        public string TableName { get; }

        /// <summary>
        /// The column whose value is bound.
        /// </summary>
        public string ColumnName { get; }

        /// <summary>
        /// The context name that the value is put under.
        /// </summary>
        public string ContextVariableName { get; }
    }
}
