/*
 * Builds a crash report from an exception and posts it as soon as the object is constructed. The
 * exception's type, message, source and stack trace are nested inside metadata, which holds the
 * app, Windows and runtime versions. That whole tree is serialized to JSON, URL-escaped, and sent
 * as the single form field "event". Any exception thrown while sending or reading the reply is
 * caught and ignored.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Collections.Generic;

namespace RecordIt
{
    class CrashReport
    {
        /// <summary>
        /// Holds the finished form body ("event=" plus the escaped JSON) for SendError to read.
        /// </summary>
        string eventJsonString;
        public CrashReport(Exception exception)
        {
            Dictionary<string, object> metaInfo = new Dictionary<string, object>();
            Dictionary<string, object> exceptionInfo = new Dictionary<string, object>();
            Dictionary<string, object> tempReport = new Dictionary<string, object>();
            JavaScriptSerializer ser = new JavaScriptSerializer();

            // fill exception information
            exceptionInfo.Add("type", exception.GetType().ToString());
            exceptionInfo.Add("message", exception.Message);
            exceptionInfo.Add("source", exception.Source);
            exceptionInfo.Add("stackTrace", exception.StackTrace);

            // fill meta information
            metaInfo.Add("AppVer", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            metaInfo.Add("windowsVer", HelperMethods.GetWindowsVersion());
            metaInfo.Add("environmentVer", Environment.Version.ToString());
            metaInfo.Add("exceptionObj", exceptionInfo);

            // The exception type appears twice: here at the top level and again inside
            // meta.exceptionObj.
            tempReport.Add("error", exception.GetType().ToString());
            tempReport.Add("meta", metaInfo);

            // Serialize to JSON
            this.eventJsonString = "event=" + Uri.EscapeDataString(ser.Serialize(tempReport));

            SendError(eventJsonString);
        }
        private void SendError(string jsonString)
        {
            // The request body is sent as an ordinary form post.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://crashreports.example/api/v1/errors");
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.Method = "POST";
            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(this.eventJsonString);
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonString, 0, bytes.Length);
                    streamWriter.Flush();
                    streamWriter.Close();
                    // The request is only completed once GetResponse is called, after the body
                    // stream is closed.
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        // The reply is read to the end, and its content is discarded.
                        streamReader.ReadToEnd();
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }
    }
}
