// Stand-in for the configurator's web service (stubs/): the real service cannot be had here.
// It keeps projects and units in memory and serves only the calls that the connection dialog
// makes. Sign-in is a plain stand-in: Auth/ always answers the signed-in user. The user's own
// calculation in the web page is stood in for by counting a unit as calculated once its design
// values are posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Configurator
{
    public class ConfiguratorServer
    {
        private class Unit
        {
            public string Id;
            public string ProjectId;
            public bool Calculated;
            public Dictionary<string, JObject> Properties = new Dictionary<string, JObject>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, string>> projects = new Dictionary<string, Dictionary<string, string>>();
        private readonly List<Unit> units = new List<Unit>();
        private int nextId;

        public ConfiguratorServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = string.Format("http://{0}:{1}/", args.Length > 1 ? args[1] : "127.0.0.1", args.Length > 0 ? args[0] : "5080");
            ConfiguratorServer server = new ConfiguratorServer(prefix);
            server.Start();
            Console.WriteLine("Configurator stand-in at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string method = context.Request.HttpMethod;
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] reply = null;
            lock (units)
            {
                reply = Route(method, path, body);
            }
            context.Response.StatusCode = reply == null ? 404 : 200;
            if (reply != null)
            {
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            context.Response.Close();
        }

        private byte[] Route(string method, string[] path, string body)
        {
            string route = method + " " + string.Join("/", path.Select((part, index) => index > 0 && part != "Ahu" && part != "BelviLix" ? "{id}" : part));
            string id = path.Length > 1 ? path[path.Length - 1] : null;
            Unit unit = units.FirstOrDefault(u => u.Id == id);
            switch (route)
            {
                case "GET Auth":
                    return Json(new JObject(new JProperty("UserName", "plugin-user")));
                case "POST Project":
                    id = (++nextId).ToString();
                    projects[id] = new Dictionary<string, string>();
                    return Json(ProjectJson(id, null));
                case "POST Project/{id}":
                    if (!projects.ContainsKey(id))
                    {
                        return null;
                    }
                    foreach (JToken property in JObject.Parse(body)["Properties"])
                    {
                        projects[id][(string)property["Key"]] = (string)property["Value"];
                    }
                    return Json(ProjectJson(id, null));
                case "POST Project/Ahu":
                    id = (string)JObject.Parse(body)["ProjectId"];
                    if (!projects.ContainsKey(id))
                    {
                        return null;
                    }
                    unit = new Unit() { Id = (++nextId).ToString(), ProjectId = id };
                    units.Add(unit);
                    return Json(ProjectJson(id, unit.Id));
                case "GET Project/{id}":
                    return projects.ContainsKey(id) ? Json(ProjectJson(id, null)) : null;
                case "GET Project/{id}/BelviLix":
                    id = path[1];
                    return projects.ContainsKey(id) ? Results(id) : null;
                case "GET v2/Ahu/{id}":
                    return unit == null ? null : Json(new JObject(new JProperty("Ahu", new JObject(
                        new JProperty("AhuId", unit.Id),
                        new JProperty("Groups", new JArray(new JObject(new JProperty("Properties", new JArray(unit.Properties.Values)))))))));
                case "PATCH v2/Ahu/{id}":
                case "POST v2/Ahu/{id}":
                case "POST Ahu/{id}":
                    if (unit == null)
                    {
                        return null;
                    }
                    foreach (JObject property in JObject.Parse(body)["Properties"])
                    {
                        unit.Properties[(string)property["Key"]] = property;
                    }
                    unit.Calculated = true;
                    return Json(new JObject(new JProperty("AhuId", unit.Id)));
            }
            return null;
        }

        private JObject ProjectJson(string projectId, string ahuId)
        {
            return new JObject(
                new JProperty("ProjectId", projectId),
                new JProperty("AhuId", ahuId),
                new JProperty("Ahus", new JArray(units.Where(u => u.ProjectId == projectId)
                    .Select(u => new JObject(new JProperty("AhuId", u.Id), new JProperty("IsCalculated", u.Calculated))))));
        }

        private static byte[] Json(JObject json)
        {
            return Encoding.UTF8.GetBytes(json.ToString());
        }

        /// <summary>
        /// The project's results: a zip holding one Windows-1252 XML with every unit's values.
        /// </summary>
        private byte[] Results(string projectId)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>\n<Project Id=\"" + projectId + "\">\n");
            foreach (Unit unit in units.Where(u => u.ProjectId == projectId))
            {
                xml.Append("  <Ahu Id=\"" + unit.Id + "\">\n");
                foreach (JObject property in unit.Properties.Values)
                {
                    xml.AppendFormat("    <{0} Unit=\"{1}\">{2}</{0}>\n", property["Key"], SecurityElement.Escape((string)property["MeasurementUnit"]), SecurityElement.Escape((string)property["Value"]));
                }
                xml.Append("  </Ahu>\n");
            }
            xml.Append("</Project>\n");

            using (MemoryStream zipStream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Create))
                using (Stream entry = zip.CreateEntry("Project" + projectId + ".xml").Open())
                {
                    byte[] bytes = Encoding.GetEncoding(1252).GetBytes(xml.ToString());
                    entry.Write(bytes, 0, bytes.Length);
                }
                return zipStream.ToArray();
            }
        }
    }
}
