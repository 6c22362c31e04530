// Stands in for the web test framework's rules, which can't be had here: each does its work on
// the response it is handed.
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Microsoft.VisualStudio.TestTools.WebTesting.Rules
{
    /// <summary>
    /// Stores every hidden input of a page in the context, as "&lt;ContextParameterName&gt;.&lt;input name&gt;".
    /// </summary>
    public class ExtractHiddenFields
    {
        private static readonly Regex Input = new Regex("<input\\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Attribute = new Regex("([\\w-]+)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))");

        /// <summary>
        /// Whether a page with no hidden input fails the request.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// The group name that the fields are stored under.
        /// </summary>
        public string ContextParameterName { get; set; }

        /// <summary>
        /// Extracts the hidden inputs of the response body.
        /// </summary>
        public void Extract(object sender, ExtractionEventArgs e)
        {
            int found = 0;
            foreach (Match input in Input.Matches(e.Response.BodyString))
            {
                string type = null;
                string name = null;
                string value = string.Empty;
                foreach (Match attribute in Attribute.Matches(input.Value))
                {
                    string text = attribute.Groups[2].Value + attribute.Groups[3].Value + attribute.Groups[4].Value;
                    switch (attribute.Groups[1].Value.ToLowerInvariant())
                    {
                        case "type": type = text; break;
                        case "name": name = text; break;
                        case "value": value = text; break;
                    }
                }

                if (name != null && string.Equals(type, "hidden", StringComparison.OrdinalIgnoreCase))
                {
                    e.WebTest.Context[this.ContextParameterName + "." + WebUtility.HtmlDecode(name)] = WebUtility.HtmlDecode(value);
                    found++;
                }
            }

            if (found == 0 && this.Required)
            {
                e.Success = false;
                e.Message = "No hidden field was found for group '" + this.ContextParameterName + "'.";
            }
        }
    }

    /// <summary>
    /// Checks whether a text stands in the response body.
    /// </summary>
    public class ValidationRuleFindText
    {
        /// <summary>
        /// The text, or regular expression, to look for.
        /// </summary>
        public string FindText { get; set; }

        /// <summary>
        /// Whether case is ignored.
        /// </summary>
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Whether FindText is a regular expression.
        /// </summary>
        public bool UseRegularExpression { get; set; }

        /// <summary>
        /// Whether the response is valid when the text is found, or when it is not.
        /// </summary>
        public bool PassIfTextFound { get; set; }

        /// <summary>
        /// Looks for the text in the response body.
        /// </summary>
        public void Validate(object sender, ValidationEventArgs e)
        {
            string body = e.Response.BodyString;
            bool found = this.UseRegularExpression
                ? Regex.IsMatch(body, this.FindText, this.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                : body.IndexOf(this.FindText, this.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
            e.IsValid = found == this.PassIfTextFound;
            if (!e.IsValid)
            {
                e.Message = (found ? "Found" : "Did not find") + " the text '" + this.FindText + "' in the response.";
            }
        }
    }

    /// <summary>
    /// Checks that the URL that answered is the request's expected response URL.
    /// </summary>
    public class ValidateResponseUrl
    {
        /// <summary>
        /// Compares the URL that answered, after redirects and less its query string, with the
        /// expected one; a request with none passes.
        /// </summary>
        public void Validate(object sender, ValidationEventArgs e)
        {
            string expected = e.Request.ExpectedResponseUrl;
            string actual = e.Response.ResponseUri.Split('?')[0];
            if (!string.IsNullOrEmpty(expected) && actual != expected)
            {
                e.IsValid = false;
                e.Message = "The response URL " + actual + " is not the expected " + expected + ".";
            }
        }
    }
}
