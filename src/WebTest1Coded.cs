/*
 * Plays a recorded browser session against a local web site as a Visual Studio coded web test,
 * taking each login name and password from a table in an Access database. GetRequestEnumerator is
 * an iterator. The test engine sends each yielded request and runs its rules before resuming the
 * method for the next one, so a value pulled from one response is already in the context when a
 * later request is sent. Hidden form fields are stored under the context groups "1", "2" and "3"
 * and read back through {{group.field}} placeholders, which ties the requests to this order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.TestTools.WebTesting;
using Microsoft.VisualStudio.TestTools.WebTesting.Rules;

namespace TestDemo
{
    /// <summary>
    /// Each binding copies one column of the current User row into the context under the name given
    /// last, which is where {{DataSource1.User.LoginName}} and {{DataSource1.User.PassWord}} in the
    /// requests get their values.
    /// </summary>
    [DataBinding("DataSource1", "User", "LoginName", "DataSource1.User.LoginName")]
    [DataBinding("DataSource1", "User", "PassWord", "DataSource1.User.PassWord")]
    [DataSource("DataSource1", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"C:\\Documents and Settings\\tester\\Desktop\\User.mdb\";Persist Security Info=False", DataBindingAccessMethod.Sequential, "User")]
    public class WebTest1Coded : WebTest
    {
        
        public WebTest1Coded()
        {
            // PreAuthenticate makes the engine send credentials with each request instead of
            // waiting for a 401 challenge first.
            this.PreAuthenticate = true;
        }

        /// <summary>
        /// None of this body runs until the engine asks for the first request, and each yield
        /// pauses the method until that request and its rules have finished.
        /// </summary>
        public override IEnumerator<WebTestRequest> GetRequestEnumerator()
        {
            // 初始化验证规则
            ValidateResponseUrl validationRule1 = new ValidateResponseUrl();
            // Handlers on the test-level ValidateResponse event run for the response of every
            // request below. ValidateResponseUrl compares the final URL after redirects with each
            // request's ExpectedResponseUrl, so that property must change whenever a target page
            // changes.
            this.ValidateResponse += new EventHandler<ValidationEventArgs>(validationRule1.Validate);

            // 初始化验证规则
            ValidationRuleFindText validationRule2 = new ValidationRuleFindText();
            // This check passes only when the exact string appears in a response, matched
            // case-sensitively and literally rather than as a regular expression. Because it is
            // attached to the whole test, every page in the sequence must contain it.
            validationRule2.FindText = "用户登录";
            validationRule2.IgnoreCase = false;
            validationRule2.UseRegularExpression = false;
            validationRule2.PassIfTextFound = true;
            this.ValidateResponse += new EventHandler<ValidationEventArgs>(validationRule2.Validate);
            
            // 初始化验证规则
            ValidationRuleFindText validationRule3 = new ValidationRuleFindText();
            validationRule3.FindText = "用户登录";
            validationRule3.IgnoreCase = false;
            validationRule3.UseRegularExpression = false;
            validationRule3.PassIfTextFound = true;
            this.ValidateResponse += new EventHandler<ValidationEventArgs>(validationRule3.Validate);

            // 针对 http://127.0.0.1:801/ 进行 Get 调用
            WebTestRequest request1 = new WebTestRequest("http://127.0.0.1:801/");
            request1.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request1.Headers.Add(new WebTestRequestHeader("Cache-Control", "max-age=0"));
            request1.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request1.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request1.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            // The request fails if the response ends on any other page, and it also fails if the
            // status code is anything but 200.
            request1.ExpectedResponseUrl = "http://127.0.0.1:801/";
            request1.ExpectedHttpStatusCode = 200;
            // The login name and password go out as query string values taken from the current
            // database row, so changing the credentials means editing the data, not this code.
            request1.QueryStringParameters.Add("user", "{{DataSource1.User.LoginName}}", false, false);
            request1.QueryStringParameters.Add("pwd", "{{DataSource1.User.PassWord}}", false, false);
            yield return request1;
            // Clearing the local once the engine resumes the iterator drops the method's reference
            // to the finished request; each yield below is followed the same way.
            request1 = null;

            // 针对 http://127.0.0.1:801/login_out_deal.aspx 进行 Get 调用
            WebTestRequest request2 = new WebTestRequest("http://127.0.0.1:801/login_out_deal.aspx");
            // ThinkTime adds a pause in seconds before the request to imitate a user; request5
            // waits three seconds instead of one.
            request2.ThinkTime = 1;
            // The engine parses the returned page and also fetches the resources it references,
            // such as images and scripts, as part of this request.
            request2.ParseDependentRequests = true;
            request2.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request2.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request2.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request2.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request2.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request2.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            // This request targets the logout page, but the URL rule expects it to end at the site
            // root, so it passes only if the server redirects there.
            request2.ExpectedResponseUrl = "http://127.0.0.1:801/";
            request2.ExpectedHttpStatusCode = 200;
            // Here driver_sid is a fixed literal rather than a placeholder, so every iteration
            // sends the same value. From request4 on, the value is taken from an extracted field.
            request2.QueryStringParameters.Add("driver_sid", "14bq3ynsdjtjspvsnhljs2a5", false, false);
            request2.QueryStringParameters.Add("login_type", "0", false, false);
            request2.QueryStringParameters.Add("user", "admin", false, false);
            request2.QueryStringParameters.Add("v", "true", false, false);

            // With ContextParameterName "1", each hidden input of this response is stored as
            // "1.<field name>". For example, a hidden input named driver_sid becomes 1.driver_sid,
            // which request4 reads.
            ExtractHiddenFields extractionRule1 = new ExtractHiddenFields();
            // With Required false, a page without hidden fields does not fail this request; the
            // missing names are simply not written.
            extractionRule1.Required = false;
            extractionRule1.ContextParameterName = "1";

            // ExtractValues is raised for this request only, after its response arrives and before
            // the iterator resumes, so the fields are in the context before request3 is sent.
            request2.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule1.Extract);
            yield return request2;
            request2 = null;

            // 针对 http://127.0.0.1:801/login_out_deal.aspx 进行 Get 调用
            WebTestRequest request3 = new WebTestRequest("http://127.0.0.1:801/login_out_deal.aspx");
            request3.ThinkTime = 1;
            request3.ParseDependentRequests = true;
            request3.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request3.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request3.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request3.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request3.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request3.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request3.ExpectedResponseUrl = "http://127.0.0.1:801/login_out_deal.aspx";
            request3.ExpectedHttpStatusCode = 200;
            request3.QueryStringParameters.Add("driver_sid", "14bq3ynsdjtjspvsnhljs2a5", false, false);
            request3.QueryStringParameters.Add("login_type", "0", false, false);
            request3.QueryStringParameters.Add("user", "admin", false, false);
            request3.QueryStringParameters.Add("v", "true", false, false);

            // Group "2" captures this response's hidden fields, and request5 posts its __VIEWSTATE
            // and __EVENTVALIDATION back.
            ExtractHiddenFields extractionRule2 = new ExtractHiddenFields();
            extractionRule2.Required = false;
            extractionRule2.ContextParameterName = "2";

            request3.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule2.Extract);
            yield return request3;
            request3 = null;

            // 针对 http://127.0.0.1:801/logo_Index.aspx 进行 Get 调用
            WebTestRequest request4 = new WebTestRequest("http://127.0.0.1:801/logo_Index.aspx");
            request4.ThinkTime = 1;
            request4.ParseDependentRequests = true;
            request4.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request4.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request4.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request4.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request4.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request4.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request4.ExpectedResponseUrl = "http://127.0.0.1:801/login_out_deal.aspx";
            request4.ExpectedHttpStatusCode = 200;
            // "{{1.driver_sid}}" is read from the context when this request is sent, so it takes
            // whatever value group "1" holds at that moment.
            request4.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request4.QueryStringParameters.Add("login_type", "0", false, false);
            request4.QueryStringParameters.Add("user", "admin", false, false);
            request4.QueryStringParameters.Add("v", "true", false, false);
            yield return request4;
            request4 = null;

            // 针对 http://127.0.0.1:801/login_main.aspx 进行 Post 调用
            WebTestRequest request5 = new WebTestRequest("http://127.0.0.1:801/login_main.aspx");
            request5.ThinkTime = 3;
            request5.ParseDependentRequests = true;
            request5.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request5.Headers.Add(new WebTestRequestHeader("Referer", "http://127.0.0.1:801/logo_Index.aspx"));
            request5.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request5.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request5.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            // The explicit Content-Type matches the body below, which FormPostHttpBody sends as
            // url-encoded name=value pairs.
            request5.Headers.Add(new WebTestRequestHeader("Content-Type", "application/x-www-form-urlencoded"));
            request5.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request5.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request5.ExpectedResponseUrl = "http://127.0.0.1:801/logo_Index.aspx";
            request5.ExpectedHttpStatusCode = 200;
            // This POST still carries the session values in its query string, read from group "1"
            // like the GETs before it.
            request5.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request5.QueryStringParameters.Add("login_type", "0", false, false);
            request5.QueryStringParameters.Add("user", "admin", false, false);
            request5.QueryStringParameters.Add("v", "true", false, false);
            FormPostHttpBody request5Body = new FormPostHttpBody();
            // These values are taken from group "2" as it stands when this request runs, so both
            // come from the same page.
            request5Body.FormPostParameters.Add("__VIEWSTATE", "{{2.__VIEWSTATE}}");
            // ASP.NET uses __EVENTVALIDATION and the __VIEWSTATE above to restore and check page
            // state on a postback, so both must be posted back as the server issued them. That is
            // why request3, which fills group "2", has to stay ahead of this request.
            request5Body.FormPostParameters.Add("__EVENTVALIDATION", "{{2.__EVENTVALIDATION}}");
            request5Body.FormPostParameters.Add("bt_MOD_CODE", "wlcp");
            // The current row's login name is embedded inside this value. With a LoginName of x,
            // the field is posted as ./x#wlcp.htm before url encoding.
            request5Body.FormPostParameters.Add("XML_URL", "./{{DataSource1.User.LoginName}}#wlcp.htm");
            request5Body.FormPostParameters.Add("hid_MODULE_NAME", "1");
            request5Body.FormPostParameters.Add("bt_function", "功能窗口:");
            request5Body.FormPostParameters.Add("Text1", "");
            // Parameters are written in the order they were added, and repeated names stay
            // repeated: Check1, Check2 and Check3 each appear twice in the body, as
            // Check1=on&Check1=on.
            request5Body.FormPostParameters.Add("Check1", "on");
            request5Body.FormPostParameters.Add("Check1", "on");
            request5Body.FormPostParameters.Add("Check2", "on");
            request5Body.FormPostParameters.Add("Check2", "on");
            request5Body.FormPostParameters.Add("Check3", "on");
            request5Body.FormPostParameters.Add("Check3", "on");
            request5.Body = request5Body;
            yield return request5;
            request5 = null;

            // 针对 http://127.0.0.1:801/app_main.aspx 进行 Get 调用
            WebTestRequest request6 = new WebTestRequest("http://127.0.0.1:801/app_main.aspx");
            request6.ThinkTime = 1;
            request6.ParseDependentRequests = true;
            request6.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request6.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request6.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request6.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request6.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request6.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request6.ExpectedResponseUrl = "http://127.0.0.1:801/login_main.aspx";
            request6.ExpectedHttpStatusCode = 200;
            request6.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request6.QueryStringParameters.Add("login_type", "0", false, false);
            request6.QueryStringParameters.Add("user", "admin", false, false);
            request6.QueryStringParameters.Add("v", "true", false, false);

            // Writing group "1" again replaces the values captured from request2. Requests 7 to 10
            // then send the driver_sid found on this page, and the earlier value stays in place
            // only if this page has no such field.
            ExtractHiddenFields extractionRule3 = new ExtractHiddenFields();
            extractionRule3.Required = false;
            extractionRule3.ContextParameterName = "1";

            request6.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule3.Extract);
            yield return request6;
            request6 = null;

            // 针对 http://127.0.0.1:801/app_main_headtab.aspx 进行 Get 调用
            WebTestRequest request7 = new WebTestRequest("http://127.0.0.1:801/app_main_headtab.aspx");
            request7.ThinkTime = 1;
            request7.ParseDependentRequests = true;
            request7.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            // This Referer is a fixed string with its own session value built in; it does not
            // follow the extracted driver_sid.
            request7.Headers.Add(new WebTestRequestHeader("Referer", "http://127.0.0.1:801/app_main.aspx?driver_sid=h36hp5ca1ixkik55twcjht45&login_type=0&user=admin&v=true"));
            request7.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request7.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request7.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request7.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request7.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            // No ExpectedHttpStatusCode is set for this request or for request8, so neither
            // requires a specific status code.
            request7.ExpectedResponseUrl = "http://127.0.0.1:801/app_main.aspx";
            request7.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request7.QueryStringParameters.Add("login_type", "0", false, false);
            request7.QueryStringParameters.Add("user", "admin", false, false);
            request7.QueryStringParameters.Add("v", "true", false, false);

            ExtractHiddenFields extractionRule4 = new ExtractHiddenFields();
            extractionRule4.Required = false;
            // Group "2" is overwritten with this page's hidden fields, replacing the values
            // request5 posted.
            extractionRule4.ContextParameterName = "2";

            request7.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule4.Extract);
            yield return request7;
            request7 = null;

            // 针对 http://127.0.0.1:801/app_main_satus.aspx 进行 Get 调用
            WebTestRequest request8 = new WebTestRequest("http://127.0.0.1:801/app_main_satus.aspx");
            request8.ThinkTime = 1;
            request8.ParseDependentRequests = true;
            request8.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request8.Headers.Add(new WebTestRequestHeader("Referer", "http://127.0.0.1:801/app_main.aspx?driver_sid=h36hp5ca1ixkik55twcjht45&login_type=0&user=admin&v=true"));
            request8.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request8.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request8.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request8.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request8.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request8.ExpectedResponseUrl = "http://127.0.0.1:801/app_main.aspx";
            request8.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request8.QueryStringParameters.Add("login_type", "0", false, false);
            request8.QueryStringParameters.Add("user", "admin", false, false);
            request8.QueryStringParameters.Add("v", "true", false, false);

            ExtractHiddenFields extractionRule5 = new ExtractHiddenFields();
            extractionRule5.Required = false;
            // This is the first time group "3" is written.
            extractionRule5.ContextParameterName = "3";

            request8.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule5.Extract);
            yield return request8;
            request8 = null;

            // 针对 http://127.0.0.1:801/login_Info.aspx 进行 Get 调用
            WebTestRequest request9 = new WebTestRequest("http://127.0.0.1:801/login_Info.aspx");
            request9.ThinkTime = 1;
            request9.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request9.Headers.Add(new WebTestRequestHeader("Referer", "http://127.0.0.1:801/app_main.aspx?driver_sid=h36hp5ca1ixkik55twcjht45&login_type=0&user=admin&v=true"));
            request9.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request9.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request9.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request9.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request9.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request9.ExpectedResponseUrl = "http://127.0.0.1:801/app_main_satus.aspx";
            request9.ExpectedHttpStatusCode = 200;
            request9.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request9.QueryStringParameters.Add("login_type", "0", false, false);
            request9.QueryStringParameters.Add("user", "admin", false, false);
            request9.QueryStringParameters.Add("v", "true", false, false);

            ExtractHiddenFields extractionRule6 = new ExtractHiddenFields();
            extractionRule6.Required = false;
            // Group "3" is written again from this response, so any field present on both pages
            // keeps the value from this later one.
            extractionRule6.ContextParameterName = "3";

            request9.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule6.Extract);
            yield return request9;
            request9 = null;

            // 针对 http://127.0.0.1:801/app_main_up.aspx 进行 Get 调用
            WebTestRequest request10 = new WebTestRequest("http://127.0.0.1:801/app_main_up.aspx");
            request10.ThinkTime = 1;
            request10.ParseDependentRequests = true;
            request10.Headers.Add(new WebTestRequestHeader("Accept", "*/*"));
            request10.Headers.Add(new WebTestRequestHeader("Referer", "http://127.0.0.1:801/app_main.aspx?driver_sid=h36hp5ca1ixkik55twcjht45&login_type=0&user=admin&v=true"));
            request10.Headers.Add(new WebTestRequestHeader("Accept-Encoding", "gzip, deflate"));
            request10.Headers.Add(new WebTestRequestHeader("Cache-Control", "no-cache"));
            request10.Headers.Add(new WebTestRequestHeader("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7"));
            request10.Headers.Add(new WebTestRequestHeader("Connection", "Keep-Alive"));
            request10.Headers.Add(new WebTestRequestHeader("UA-CPU", "x86"));
            request10.ExpectedResponseUrl = "http://127.0.0.1:801/login_Info.aspx";
            request10.ExpectedHttpStatusCode = 200;
            request10.QueryStringParameters.Add("driver_sid", "{{1.driver_sid}}", false, false);
            request10.QueryStringParameters.Add("login_type", "0", false, false);
            request10.QueryStringParameters.Add("user", "admin", false, false);
            request10.QueryStringParameters.Add("v", "true", false, false);

            ExtractHiddenFields extractionRule7 = new ExtractHiddenFields();
            extractionRule7.Required = false;
            extractionRule7.ContextParameterName = "2";

            request10.ExtractValues += new EventHandler<ExtractionEventArgs>(extractionRule7.Extract);
            // After this last yield the method returns, which ends the request sequence for this
            // iteration.
            yield return request10;
            request10 = null;
            
        }
    }
}
