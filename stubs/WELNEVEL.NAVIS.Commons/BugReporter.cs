// Stand-in for NAVIS's WELNEVEL.NAVIS.BugReporter (not served): files a report with its archive on a Redmine
// through Redmine's REST API (POST /uploads.json, then POST /issues.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace WELNEVEL.NAVIS.BugReporter
{
    public static class Reporter
    {
        /// <summary>Files an issue in the project at the Redmine <paramref name="uri"/> with the note, the licence code and the file attached.</summary>
        public static void SendReport(string uri, string project, string user, string password, string licenceCode, string note, string file, bool isPrivate)
        {
            var json = new JavaScriptSerializer();
            using (var client = new WebClient())
            {
                client.BaseAddress = uri.TrimEnd('/') + "/";
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                client.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
                var upload = (IDictionary<string, object>)((IDictionary<string, object>)json.DeserializeObject(
                    Encoding.UTF8.GetString(client.UploadData("uploads.json", File.ReadAllBytes(file)))))["upload"];

                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString("issues.json", json.Serialize(new
                {
                    issue = new
                    {
                        project_id = project,
                        subject = "Black box " + Path.GetFileName(file),
                        description = note + "\n\nLicence: " + licenceCode,
                        is_private = isPrivate,
                        uploads = new[] { new { token = upload["token"], filename = Path.GetFileName(file), content_type = "application/zip" } }
                    }
                }));
            }
        }
    }
}
