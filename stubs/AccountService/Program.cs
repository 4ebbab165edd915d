/*
 * Stand-in for the account service that WebApiClient posts to, a sign-in service that can't be
 * had. It listens on http://127.0.0.1:<port>/ and answers a POST to /ClientApi/<name>, for each of
 * the nine endpoint names that WebApiClient uses, with 200 and an empty JSON object, because the
 * request and response types hold no members. Anything else gets 404. It grants no licence.
 * Start: mono AccountService.exe <port>; it runs until it is stopped.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace AccountService
{
    static class Program
    {
        static readonly string[] endpoints = {
            "RegisterUser", "RegisterUserVerify", "RegisterUserSendVerification", "GetUser", "CheckVersion",
            "ChangePassword", "RemoveUserPcLink", "LostPassword", "LostPasswordSendVerification"
        };

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Account service stand-in listening on http://127.0.0.1:" + args[0] + "/ClientApi/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                bool answered = context.Request.HttpMethod == "POST" && path.Length == 2 && path[0] == "ClientApi" && endpoints.Contains(path[1]);
                context.Response.StatusCode = answered ? 200 : 404;
                if (answered)
                {
                    byte[] body = Encoding.UTF8.GetBytes("{}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }
    }
}
