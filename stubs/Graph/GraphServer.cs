/*
 * Plain stand-in for the Graph API's sign-in service, which this machine cannot reach. It answers
 * GET /me?access_token=T with the id and e-mail given for T at the start, and an OAuth error for
 * any other token. Start: mono Graph.exe <prefix> <token>=<email> ...
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Graph
{
    public class GraphServer
    {
        public int Requests;
        private readonly HttpListener listener = new HttpListener();
        private readonly List<KeyValuePair<string, string>> users;

        public GraphServer(string prefix, IEnumerable<string> tokenEmails)
        {
            users = tokenEmails.Select(a => a.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p[1])).ToList();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Interlocked.Increment(ref Requests);
                string token = context.Request.QueryString["access_token"];
                int index = users.FindIndex(u => u.Key == token);
                string body = "{\"error\":{\"message\":\"Invalid OAuth access token.\",\"type\":\"OAuthException\",\"code\":190}}";
                context.Response.StatusCode = 400;
                if (context.Request.Url.AbsolutePath.EndsWith("/me") && index != -1)
                {
                    // This stub sends the e-mail without being asked for it, unlike the Graph API,
                    // which leaves email out of /me unless the request names it in fields; the id
                    // is only the token's position plus one.
                    body = "{\"id\":\"" + (index + 1) + "\",\"email\":\"" + users[index].Value + "\"}";
                    context.Response.StatusCode = 200;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            new GraphServer(args[0], args.Skip(1));
            Console.WriteLine("Graph stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
