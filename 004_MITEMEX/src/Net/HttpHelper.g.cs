using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace MITEMEX.Net {
    public static class HttpHelper {
        public static string ToQueryString(NameValueCollection nvc)
        {
            var array = (from key in nvc?.AllKeys
                    from value in nvc.GetValues(key)
                    select string.Format(LocalizationHelper.GetCurrentCulture(),"{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(value)))
                .ToArray();
            return string.Join("&", array);
        }
    }
}
