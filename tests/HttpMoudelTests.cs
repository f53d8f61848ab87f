/*
 * Checks HttpMoudel's GetString and PostString against a small HTTP server that each test instance
 * starts on a random loopback port. The constructor starts the listener and a background loop.
 * Serve answers by path with a GBK page whose charset is given only in a meta tag, a gzip-packed
 * UTF-8 body, or an echo of the request's media type and body. Dispose closes the listener, and
 * the loop ends when GetContext fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace 摸鱼神器.Tests
{
    /// <summary>
    /// HttpMoudel against a small HttpListener on 127.0.0.1 that answers by path.
    /// </summary>
    public class HttpMoudelTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;

        public HttpMoudelTests()
        {
            // Next's upper bound is exclusive, so the port is 20000–59999; a port already in use
            // is not retried.
            var port = new Random().Next(20000, 60000);
            root = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(root);
            listener.Start();
            Task.Run(() => Serve());
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // An HttpListenerException from GetContext ends the loop.
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                var request = context.Request;
                var response = context.Response;
                byte[] body;
                // A path ending in "bare" gets a reply whose content-type names no charset.
                var type = request.Url.AbsolutePath.EndsWith("bare") ? "text/plain" : "text/plain; charset=utf-8";
                if (request.Url.AbsolutePath == "/gbk")
                {
                    // The content-type names no charset, so the client can read "摸鱼神器" only from
                    // the meta tag's gbk.
                    response.ContentType = "text/html";
                    body = Encoding.GetEncoding("gbk").GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gbk\" /></head><body>摸鱼神器</body></html>");
                }
                else if (request.Url.AbsolutePath.StartsWith("/gzip"))
                {
                    response.ContentType = type;
                    var packed = new MemoryStream();
                    // The GZipStream must be disposed before ToArray so that its last block and
                    // trailer reach packed.
                    using (var gzip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        var text = Encoding.UTF8.GetBytes("压缩的正文");
                        gzip.Write(text, 0, text.Length);
                    }
                    body = packed.ToArray();
                }
                else
                {
                    response.ContentType = type;
                    // The echo is the media type without parameters, a space, then the body, e.g.
                    // "application/json {\"a\":1}".
                    body = Encoding.UTF8.GetBytes(request.ContentType.Split(';')[0] + " " + new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                }
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }

        [Fact]
        public void GetString_TakesCharsetFromMetaTag_UnpacksGzip()
        {
            var http = new HttpMoudel();
            Assert.Contains("<body>摸鱼神器</body>", http.GetString(root + "gbk"));
            Assert.Equal("压缩的正文", http.GetString(root + "gzip"));
            // "gzipbare" checks that unpacking works when the reply names no charset.
            Assert.Equal("压缩的正文", http.GetString(root + "gzipbare"));
        }

        [Fact]
        public void PostString_SendsFormOrJson()
        {
            var http = new HttpMoudel();
            // "中" comes back as %E4%B8%AD, its UTF-8 bytes percent-encoded, and the name=value
            // body goes out as a form.
            Assert.Equal("application/x-www-form-urlencoded a=1&b=%E4%B8%AD", http.PostString(root + "echo", "a=1&b=中", Encoding.UTF8));
            Assert.Equal("application/json {\"a\":1}", http.PostString(root + "echo", "{\"a\":1}", Encoding.UTF8));
            // The reply names no charset here, and the body must still come back as a form echo.
            Assert.Equal("application/x-www-form-urlencoded a=1", http.PostString(root + "echobare", "a=1", Encoding.UTF8));
            Assert.Equal("压缩的正文", http.PostString(root + "gzipbare", "a=1", Encoding.UTF8));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
