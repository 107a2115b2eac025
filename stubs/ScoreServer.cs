// Stand-in for the game's score server, which is not rebuilt here. It listens on a free port of
// 127.0.0.1 and takes a nickname POSTed to /fireball/nickname in the game's encrypted form fields:
// "Success" when the length sent is the data's and the name is not empty, "Failed" otherwise.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public class ScoreServer : IDisposable
{
    const string Password = "YOUR_PASSWORD_HERE"; // the secret that the game's NickName shares with the server
    readonly HttpListener listener = new HttpListener();

    public string Url { get; }

    public ScoreServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            string answer = Answer(context.Request, HttpUtility.ParseQueryString(body));
            context.Response.OutputStream.Write(Encoding.ASCII.GetBytes(answer));
            context.Response.Close();
        }
    }

    static string Answer(HttpListenerRequest request, NameValueCollection form)
    {
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/fireball/nickname")
        {
            return "NotFound";
        }
        try
        {
            string data = form["fireball_high_data"];
            string fields = Decrypt(data);
            string name = fields.StartsWith("name:") ? fields.Substring(5).Split(';')[0] : "";
            return Decrypt(form["fireball_high_value"]) == data.Length.ToString() && name != "" ? "Success" : "Failed";
        }
        catch (Exception e) when (e is ArgumentNullException || e is FormatException || e is CryptographicException)
        {
            return "Failed";
        }
    }

    static string Decrypt(string base64)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(Encoding.ASCII.GetBytes(Password));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(base64), new byte[16]));
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
