// Stand-in for the game's lobby server (the real one can't be had): a small HTTP program that keeps rooms and each
// room's messages in memory and answers LORDELIO.NetworkFunctions. A request is "?action=..." with a body of the
// records' query parts ("&name=value", as their ToPhpString writes them, the values URL-encoded); the answers are the XML
// of the records (GameRoom, GameRoomTable, MessageRecord, MessageQue) as XmlSerializer reads them.
//   dotnet run --project stubs/LobbyServer [http://localhost:8080/]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace LobbyServer
{
    public class Lobby
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<int, XElement> rooms = new Dictionary<int, XElement>();
        readonly Dictionary<int, List<XElement>> messages = new Dictionary<int, List<XElement>>();
        int lastRoomID, lastSeqID;

        public Lobby(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            new Lobby(prefix).Start();
            Console.WriteLine("Lobby server on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        // answers requests, one at a time, on a thread of its own until Stop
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
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // the query parts in order; a value runs to the next '&' and may hold '=' (base64), and is URL-decoded
            List<(string name, string value)> fields = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => (part.Split('=')[0], part.Contains('=') ? WebUtility.UrlDecode(part.Substring(part.IndexOf('=') + 1)) : "")).ToList();
            string Field(string name) => fields.FirstOrDefault(f => f.name == name).value ?? "";
            int.TryParse(Field("roomID"), out int roomID);
            XElement reply = null;
            switch (context.Request.QueryString["action"])
            {
                // a new room (roomID 0 or unknown) or a new version of one
                case "publish":
                    if (!rooms.ContainsKey(roomID))
                    {
                        roomID = ++lastRoomID;
                        messages[roomID] = new List<XElement>();
                    }
                    reply = rooms[roomID] = new XElement("GameRoom", new XElement("roomID", roomID),
                        fields.Where(f => f.name != "roomID").Select(f => new XElement(f.name, f.value)));
                    break;

                case "rooms":
                    reply = new XElement("GameRoomTable", new XElement("gameRoom",
                        rooms.Values.Where(r => (string)r.Element("gameName") == Field("gameName"))));
                    break;

                case "close":
                    rooms.Remove(roomID);
                    messages.Remove(roomID);
                    reply = new XElement("GameRoomTable");
                    break;

                case "post":
                    if (messages.ContainsKey(roomID))
                    {
                        reply = new XElement("MessageRecord", new XElement("seqID", ++lastSeqID), new XElement("sender", Field("sender")),
                            new XElement("time", DateTime.Now.ToString("s")), new XElement("message", Field("message")));
                        messages[roomID].Add(reply);
                    }
                    break;

                // the room's messages after seqID
                case "messages":
                    int.TryParse(Field("seqID"), out int seqID);
                    reply = new XElement("MessageQue", new XElement("messages",
                        messages.GetValueOrDefault(roomID, new List<XElement>()).Where(m => (int)m.Element("seqID") > seqID)));
                    break;
            }
            context.Response.StatusCode = reply == null ? 404 : 200;
            byte[] answer = Encoding.UTF8.GetBytes(reply == null ? "no such room or action" : reply.ToString());
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
