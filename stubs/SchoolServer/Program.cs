// Replacement for the school's server, which can't be had: it serves exactly the HTTP calls that
// the client's proxies make, computed from the JSON data files in data/. Each answer is
// {"code": 0 on success, "msg": text, "data": ...}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SchoolServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8080";
            Start("http://127.0.0.1:" + port + "/", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Console.WriteLine("学校服务器替身已启动: 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string dataDir)
        {
            JObject school = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "school.json")));
            JArray orgchart = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "orgchart.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread th = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    string path = ctx.Request.Url.AbsolutePath.Trim('/');
                    byte[] body;
                    if (path.StartsWith("files/"))
                    {
                        string file = Path.Combine(dataDir, "files", Path.GetFileName(path));
                        body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                        ctx.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    }
                    else
                    {
                        lock (school)
                        {
                            body = Encoding.UTF8.GetBytes(Answer(school, orgchart, path, ctx.Request.QueryString));
                        }
                        ctx.Response.ContentType = path == "msgcenter" ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
                    }
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            th.IsBackground = true;
            th.Start();
            return listener;
        }

        private static string Ok(JToken data)
        {
            return new JObject { ["code"] = 0, ["msg"] = "", ["data"] = data }.ToString();
        }

        private static string Fail(string msg)
        {
            return new JObject { ["code"] = 1, ["msg"] = msg }.ToString();
        }

        private static JObject Person(JToken user, string roles)
        {
            return new JObject { ["name"] = user["name"], ["userId"] = user["uid"], ["roles"] = roles ?? user["roles"], ["icon"] = user["icon"] };
        }

        private static string Answer(JObject school, JArray orgchart, string path, System.Collections.Specialized.NameValueCollection q)
        {
            JArray users = (JArray)school["users"];
            if (path == "login")
            {
                JToken login = users.FirstOrDefault(u => (string)u["account"] == q["account"]);
                if (login == null || (string)login["password"] != q["password"])
                {
                    return Fail("账号或密码错误");
                }
                JObject info = (JObject)school["school"].DeepClone();
                info["accountId"] = login["account"];
                info["userName"] = login["name"];
                info["fleafUid"] = login["uid"].ToString();
                return Ok(info);
            }
            JToken user = users.FirstOrDefault(u => u["uid"].ToString() == q["uid"]);
            if (user == null)
            {
                return path == "msgcenter" ? "<html><body>用户不存在</body></html>" : Fail("用户不存在");
            }
            long uid = (long)user["uid"];
            switch (path)
            {
                case "orgchart":
                    return Ok(new JObject { ["treeList"] = orgchart });
                case "orgchartnew":
                    return Ok(new JObject
                    {
                        ["list"] = new JArray(users.Select(u => Person(u, null))),
                        ["teacher"] = new JArray(users.Where(u => (string)u["roles"] == "teacher").Select(u => Person(u, null)))
                    });
                case "userinfo":
                    return Ok(new JObject { ["SpaceStatus"] = user["sign"], ["SchoolName"] = school["school"]["schoolName"] });
                case "applyfriends":
                    return Ok(new JArray(school["requests"].Where(r => (long)r["to"] == uid).Select(r => new JObject { ["userId"] = r["userId"], ["name"] = r["name"], ["remark"] = r["remark"] })));
                case "friends":
                    return Ok(new JArray(users.Where(u => user["friends"].Any(f => (long)f == (long)u["uid"])).Select(u => Person(u, "user"))));
                case "groups":
                    return Ok(new JArray(school["groups"].Where(g => g["members"].Any(m => (long)m == uid))
                        .Select(g => new JObject { ["name"] = g["name"], ["userId"] = g["id"], ["roles"] = "forum", ["members"] = g["members"] })));
                case "addfriend":
                    if (!users.Any(u => u["uid"].ToString() == q["friend"]))
                    {
                        return Fail("用户不存在");
                    }
                    ((JArray)school["requests"]).Add(new JObject { ["to"] = long.Parse(q["friend"]), ["userId"] = uid, ["name"] = user["name"], ["remark"] = q["remark"] });
                    return Ok(null);
                case "quicklinks":
                    return Ok(school["links"]);
                case "unreadmsg":
                    return Ok(new JObject { ["count"] = school["notices"].Count(n => (long)n["to"] == uid) });
                case "msgcenter":
                    return "<html><body>" + string.Concat(school["notices"].Where(n => (long)n["to"] == uid).Select(n => "<p>" + WebUtility.HtmlEncode((string)n["text"]) + "</p>")) + "</body></html>";
            }
            return Fail("未知请求: " + path);
        }
    }
}
