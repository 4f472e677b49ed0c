using System.Net;
using System.Text.RegularExpressions;

namespace WebAppAdlibData.Tests
{
    //drives the page as a browser does: GET it, then POST the form back
    public class Browser
    {
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://localhost:8080/") };

        public string Html { get; private set; } = "";

        public async Task Open()
        {
            Html = await http.GetStringAsync("");
        }

        //posts each input's current value, the given values in their place, and presses target:
        //a submit button by its name, an input button or a link through __EVENTTARGET, as __doPostBack does
        public async Task Post(string target, params (string Name, string Value)[] values)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                Dictionary<string, string> attributes = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"")
                    .ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
                string type = attributes["type"];
                if (type == "text" || type == "hidden" || type == "submit" && attributes["name"] == target)
                    form[attributes["name"]] = attributes.GetValueOrDefault("value", "");
            }
            if (!form.ContainsKey(target))
                form["__EVENTTARGET"] = target;
            foreach ((string name, string value) in values)
                form[name] = value;
            HttpResponseMessage response = await http.PostAsync("default.aspx", new FormUrlEncodedContent(form));
            Html = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }
    }
}
