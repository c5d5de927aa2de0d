// Stand-in for the account server (a sign-in service, not rebuilt). It listens on 127.0.0.1 at the
// port given as its argument, takes a form post with a username, and answers with that account's
// record from accounts.json beside it, or with a failure status and message for an unknown or empty
// username. Passwords are not checked and no account is paid.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace AccountServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            JObject accounts = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("account server on 127.0.0.1:" + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string username = body.Split('&').Select(p => p.Split('='))
                    .Where(p => p[0] == "username").Select(p => Uri.UnescapeDataString(p[1].Replace('+', ' ')))
                    .FirstOrDefault() ?? "";
                JObject answer = accounts[username] as JObject;
                if (username.Length == 0 || answer == null)
                {
                    answer = new JObject { { "status", "failure" }, { "message", "Unknown account: " + username } };
                }
                else
                {
                    answer = (JObject)answer.DeepClone();
                    answer["status"] = "success";
                }
                Console.WriteLine(username + " -> " + answer["status"]);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
