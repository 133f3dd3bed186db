// Stand-in for the online notebook service (a server that can't be had here): it serves HTTP on
// 127.0.0.1, checks the users given at start by HTTP basic authentication, and keeps entries
// (id, file name, content, owner) in memory. An entry is read-only for every user but its owner.
//   GET /login             200 for a known user with the right password, else 401
//   GET /entries           the entries as XML, each with ReadOnly for the asking user
//   GET /entries/ID        the entry's file
//   POST /entries/NAME     a new entry of the asking user with the body as its file; answers the entry
//   PUT /entries/ID        the body as the entry's new file; 403 for a user who does not own it
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace NotebookService
{
    public class Service
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> users;
        private readonly Dictionary<string, Tuple<string, string, byte[]>> entries = new Dictionary<string, Tuple<string, string, byte[]>>();

        /// <summary>
        /// Starts serving at the port for the users given as "name:password".
        /// </summary>
        public Service(int port, IEnumerable<string> users)
        {
            this.users = users.Select(u => u.Split(new[] { ':' }, 2)).ToDictionary(u => u[0], u => u[1]);
            Address = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(Address);
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; private set; }

        public static void Main(string[] args)
        {
            Console.WriteLine("serving at " + new Service(int.Parse(args[0]), args.Skip(1)).Address);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                var context = listener.GetContext();
                lock (entries)
                {
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception exp)
                    {
                        Console.Error.WriteLine(exp);
                        context.Response.StatusCode = 400;
                    }
                }

                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var identity = (HttpListenerBasicIdentity)context.User.Identity;
            var user = identity.Name;
            string password;
            var response = context.Response;
            if (!users.TryGetValue(user, out password) || password != identity.Password)
            {
                response.StatusCode = 401;
                return;
            }

            var request = context.Request;
            var path = request.Url.AbsolutePath.Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            Tuple<string, string, byte[]> entry = null;
            if (path.Length == 2 && request.HttpMethod != "POST" && !entries.TryGetValue(path[1], out entry))
            {
                response.StatusCode = 404;
            }
            else if (path[0] == "login")
            {
                response.StatusCode = 200;
            }
            else if (path.Length == 1)
            {
                Write(response, new XElement("ArrayOfEntry", entries.Select(e => Describe(e.Key, e.Value, user))));
            }
            else if (request.HttpMethod == "GET")
            {
                response.OutputStream.Write(entry.Item3, 0, entry.Item3.Length);
            }
            else if (request.HttpMethod == "POST")
            {
                var id = Guid.NewGuid().ToString("N");
                entries[id] = Tuple.Create(path[1], user, body.ToArray());
                Write(response, Describe(id, entries[id], user));
            }
            else if (entry.Item2 != user)
            {
                response.StatusCode = 403;
            }
            else
            {
                entries[path[1]] = Tuple.Create(entry.Item1, user, body.ToArray());
            }
        }

        private static XElement Describe(string id, Tuple<string, string, byte[]> entry, string user)
        {
            return new XElement("Entry", new XElement("EId", id), new XElement("FileName", entry.Item1), new XElement("Owner", entry.Item2), new XElement("ReadOnly", entry.Item2 != user));
        }

        private static void Write(HttpListenerResponse response, XElement xml)
        {
            response.ContentType = "text/xml";
            xml.Save(response.OutputStream);
        }
    }
}
