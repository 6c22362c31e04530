using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WebSite;
using WebTestHost;

namespace TestDemo.Tests
{
    /// <summary>
    /// Runs WebTest1Coded through the web test runner against the site, once per row of User.csv.
    /// </summary>
    [TestClass]
    public class WebTest1CodedTest
    {
        /// <summary>
        /// Each row logs in, carries the extracted session and form state into later requests, and
        /// reports the recorded expected URLs that another page answers.
        /// </summary>
        [TestMethod]
        public void RunsOncePerRowWithExtractedValues()
        {
            Site site = new Site();
            site.Start();
            List<RequestResult> results;
            try
            {
                results = Runner.Run("User.csv");
            }
            finally
            {
                site.Stop();
            }

            string[] rows = File.ReadAllLines("User.csv");
            Assert.AreEqual((rows.Length - 1) * 10, results.Count);
            for (int row = 1; row < rows.Length; row++)
            {
                RequestResult[] requests = results.Where(r => r.Row == row).ToArray();
                Assert.IsTrue(requests[0].Passed, string.Join(" ", requests[0].Messages));
                Assert.IsTrue(requests[1].Passed, string.Join(" ", requests[1].Messages));
                string sid = Regex.Match(requests[1].Response.BodyString, "name=\"driver_sid\" value=\"(\\w+)\"").Groups[1].Value;
                StringAssert.Contains(requests[3].Url, "driver_sid=" + sid + "&");
                Assert.AreEqual(200, requests[4].Response.StatusCode);
                StringAssert.Contains(requests[4].Response.BodyString, "./" + rows[row].Split(',')[0] + "#wlcp.htm");
                Assert.IsFalse(requests[3].Passed);
                CollectionAssert.Contains(requests[3].Messages, "The response URL http://127.0.0.1:801/logo_Index.aspx is not the expected http://127.0.0.1:801/login_out_deal.aspx.");
            }
        }
    }
}
