using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace 摸鱼神器
{
    public static class StringExt
    {
        /// <summary>
        /// URL-encodes the text in the given encoding, as a site that expects, say, gbk queries needs.
        /// </summary>
        public static string UrlEncode(string str, Encoding ec)
        {
            return HttpUtility.UrlEncode(str, ec);
        }
        /// <summary>
        /// Splits "name=value&amp;name=value" into the name/value pairs of a form.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ToFormUrlEncodedContent(this string param)
        {
            return param.Split('&').Where(x => x.Length > 0).Select(x => x.Split(new[] { '=' }, 2))
                .Select(x => new KeyValuePair<string, string>(x[0], x.Length > 1 ? x[1] : string.Empty)).ToList();
        }
    }
}
