/*
 * Wraps one HttpClient whose handler shares a cookie container, so cookies set by any response go
 * out with later requests from the same instance. The Get and Post task methods feed the blocking
 * GetString and PostString wrappers, which wait on each task; the wrappers that decode bytes
 * themselves also pick a text encoding. GetString tries the Content-Type charset, then for
 * text/html a charset in a meta tag, then UTF-8. Send failures surface as AggregateException from
 * Wait, while non-success codes throw HttpRequestException only where EnsureSuccessStatusCode is
 * called.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace 摸鱼神器
{
    public class HttpMoudel
    {
        public string zh { get; protected set; }
        public string mm { get; protected set; }

        public bool loginStatus { get; protected set; }

        private bool _useProxy { get; set; }
        /// <summary>
        /// Reports true only when the flag is on and the static _webProxy is non-null, so the
        /// constructor's default of true still reads as false while no proxy object exists.
        /// </summary>
        public bool useProxy
        {
            get
            {
                if (_useProxy && _webProxy != null)
                    return true;
                else
                    return false;
            }
            set
            {
                _useProxy = value;
            }
        }

        /// <summary>
        /// This is the object handed to the handler in the constructor; assigning a new container
        /// to this property later leaves the handler still using the first one.
        /// </summary>
        public CookieContainer cookies { get; set; }
        /*
         * 这三项是为了处理http请求中转跳处理初始化的，转跳默认是开启的，可以抓取转跳后的html
         * UseCookies这项忘记是谁的提醒了，用来支持自动cookie操作的
         */
        private HttpClientHandler handler { get; set; }
        private HttpClient http { get; set; }
        /// <summary>
        /// Handler and client live as long as the instance, so every request shares the same
        /// cookies, default headers and connections.
        /// </summary>
        public HttpMoudel()
        {
            cookies = new CookieContainer();
            handler = new HttpClientHandler();
            handler.CookieContainer = cookies;
            handler.UseCookies = true;
            http = new HttpClient(handler);
            _useProxy = true;

        }
        /// <summary>
        /// Static, so one proxy value is shared by every HttpMoudel instance.
        /// </summary>
        private static WebProxy _webProxy { get; set; }
        /// <summary>
        /// new Uri throws UriFormatException for a relative or malformed address before anything is
        /// sent.
        /// </summary>
        public Task<HttpResponseMessage> Send(string uri, HttpContent content, HttpMethod httpMethod)
        {
            return this.Send(new HttpRequestMessage()
            {
                RequestUri = new Uri(uri),
                Method = httpMethod,
                Content = content
            });
        }
        /// <summary>
        /// A HttpRequestMessage can go through SendAsync only once; sending the same object again
        /// throws InvalidOperationException.
        /// </summary>
        public Task<HttpResponseMessage> Send(HttpRequestMessage requestMessage)
        {
            return this.http.SendAsync(requestMessage);
        }
        /// <summary>
        /// Headers added here go on every later request from this instance; adding the same name
        /// again appends a value, and content headers such as Content-Type are rejected by Add.
        /// </summary>
        public void AddDefaultRequestHeaders(string name,string value)
        {
            this.http.DefaultRequestHeaders.Add(name, value);
        }
        /// <summary>
        /// Returns the unchecked response task; status codes are tested only by the string readers
        /// that call EnsureSuccessStatusCode.
        /// </summary>
        public Task<HttpResponseMessage> Get(string uri)
        {
            return this.http.GetAsync(uri);
        }
        public string GetString(string uri, params string[] args)
        {
            return GetString(string.Format(uri, args));
        }
        public string GetString(string uri, out HttpResponseMessage httpResponseMessage)
        {
            var task = Get(uri);
            // Wait blocks the calling thread; a failed send surfaces here as AggregateException,
            // while a non-2xx status throws HttpRequestException on the next line.
            task.Wait();
            task.Result.EnsureSuccessStatusCode();
            httpResponseMessage = task.Result;
            var stask = task.Result.Content.ReadAsStreamAsync();
            stask.Wait();
            // Gzip bodies are decoded with the header charset, else as UTF-8; no meta tag is read.
            if (SysExt.IsGzip(stask.Result))
            {
                return SysExt.DecompressGzip(stask.Result, Encoding.GetEncoding(task.Result.Content.Headers.ContentType.CharSet ?? "utf-8"));
            }
            else
            {
                // GetAsync buffers the whole body by default, so the bytes can still be read after
                // the stream was inspected.
                var arraytask = task.Result.Content.ReadAsByteArrayAsync();
                arraytask.Wait();
                Encoding ec = null;
                if (task.Result.Content.Headers.ContentType.CharSet != null)
                    ec = Encoding.GetEncoding(task.Result.Content.Headers.ContentType.CharSet);
                else
                {
                    // Exact string comparison, so only text/html replies without a charset header
                    // get the meta-tag search; any other type falls to UTF-8.
                    if (task.Result.Content.Headers.ContentType.MediaType == "text/html")
                    {
                        // The body is read as UTF-8 only to find the meta tag, whose ASCII text
                        // survives in other encodings; the bytes are decoded again below with the
                        // chosen encoding.
                        var str = Encoding.UTF8.GetString(arraytask.Result);
                        // This pattern expects http-equiv before content: <meta
                        // http-equiv="Content-Type" content="text/html; charset=gbk"> yields
                        // "text/html; charset=gbk" and then cc "gbk". Because . skips newlines, a
                        // tag split over lines matches neither pattern and UTF-8 is used.
                        if (Regex.IsMatch(str, "<meta.*?http-equiv=\"Content-Type\".*?content=\"(.*?)\""))
                        {
                            var content = Regex.Match(str, "<meta.*?http-equiv=\"Content-Type\".*?content=\"(.*?)\"").Groups[1].Value;
                            var cc = Regex.Match(content, "charset\\=([^\\s]+)").Groups[1].Value.Trim();
                            // A tag without a charset falls back to UTF-8; an unknown charset
                            // makes the lookup throw.
                            ec = cc == "" ? Encoding.UTF8 : Encoding.GetEncoding(cc);
                        }
                        else if (Regex.IsMatch(str, "<meta.*?content=\"(.*?)\".*?http-equiv=\"Content-Type\""))
                        {
                            // Same lookup for tags that put content before http-equiv.
                            var cc = Regex.Match(Regex.Match(str, "<meta.*?content=\"(.*?)\".*?http-equiv=\"Content-Type\"").Groups[1].Value, "charset\\=([^\\s]+)").Groups[1].Value;
                            ec = cc == "" ? Encoding.UTF8 : Encoding.GetEncoding(cc);
            
                        }
                        else { ec = Encoding.UTF8; }
                    }
                    else { ec = Encoding.UTF8; }
                }
                return ec.GetString(arraytask.Result);
            }
        }

        public string GetString(string uri)
        {
            HttpResponseMessage httpResponseMessage;
            return GetString(uri, out httpResponseMessage);
        }
        public Task<HttpResponseMessage> Post(string uri, HttpContent content)
        {
            return this.http.PostAsync(uri, content);
        }
        public Task<string> PostStringAsync(string uri, HttpContent content)
        {
            // Only the send is waited on; the returned task still reads the body, and no status
            // check is made, so error pages come back as text.
            var task = Post(uri, content);
            task.Wait();
            return task.Result.Content.ReadAsStringAsync();
        }
        public string PostString(string uri, string param, Encoding ec, out HttpResponseMessage httpResponseMessage)
        {
            HttpContent content=null;
            // A parameter starting with { such as {"k":1} is sent as JSON in the given encoding;
            // anything else, such as searchkey=abc, goes through ToFormUrlEncodedContent into a
            // form body, which ec does not affect.
            if (param.StartsWith("{"))
                content = new StringContent(param, ec, "application/json");
            else
                content = new FormUrlEncodedContent(param.ToFormUrlEncodedContent());
            var task = Post(uri, content);
            task.Wait();
            task.Result.EnsureSuccessStatusCode();
            httpResponseMessage = task.Result;
            var stask = task.Result.Content.ReadAsStreamAsync();
            stask.Wait();
            if (SysExt.IsGzip(stask.Result))
            {
                return SysExt.DecompressGzip(stask.Result, Encoding.GetEncoding(task.Result.Content.Headers.ContentType.CharSet ?? "utf-8"));
            }
            else
            {
                var arraytask = task.Result.Content.ReadAsByteArrayAsync();
                arraytask.Wait();
                // Unlike GetString there is no meta-tag fallback: a reply without a charset header
                // is read as UTF-8.
                return Encoding.GetEncoding(task.Result.Content.Headers.ContentType.CharSet ?? "utf-8").GetString(arraytask.Result);
            }
        }

        public Task<string> PostStringAsync(string uri, string param, out HttpResponseMessage httpResponseMessage)
        {
            HttpContent content = null;
            // JSON here is always UTF-8 and the status is not checked; decoding is left to
            // ReadAsStringAsync.
            if (param.StartsWith("{"))
                content = new StringContent(param, Encoding.UTF8, "application/json");
            else
                content = new FormUrlEncodedContent(param.ToFormUrlEncodedContent());
            var task = Post(uri, content);
            task.Wait();
            httpResponseMessage = task.Result;
            return task.Result.Content.ReadAsStringAsync();
        }
        /// <summary>
        /// Blocks on the async variant, so its unchecked status and UTF-8 JSON body apply here too.
        /// </summary>
        public string PostString(string uri, string param)
        {
            HttpResponseMessage httpResponseMessage;
            var task = PostStringAsync(uri, param, out httpResponseMessage);
            task.Wait();
            return task.Result;
        }
        public string PostString(string uri, string param, out HttpResponseMessage httpResponseMessage)
        {
            var task = PostStringAsync(uri, param, out httpResponseMessage);
            task.Wait();
            return task.Result;
        }
        /// <summary>
        /// Routes through the overload that checks the status code and decodes by the header
        /// charset or UTF-8.
        /// </summary>
        public string PostString(string uri, string param, Encoding ec)
        {
            HttpResponseMessage httpResponseMessage;
            return PostString(uri, param, ec, out httpResponseMessage);
        }
    }
}
