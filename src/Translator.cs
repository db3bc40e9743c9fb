using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Blur
{
    /// <summary>
    /// Client of the web translation service whose URL is the "TranslatorUrl" setting in App.config.
    /// </summary>
    public class Translator
    {
        private static Translator m_Instance;

        public static Translator Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new Translator();
                return m_Instance;
            }
        }

        private Dictionary<string, string> m_Languages = new Dictionary<string, string>
        {
            // No source language given: the service detects it.
            { "unknown", "" },
            { "arabic", "ar" },
            { "catalan", "ca" },
            { "chinese", "zh" },
            { "dutch", "nl" },
            { "english", "en" },
            { "french", "fr" },
            { "galician", "gl" },
            { "german", "de" },
            { "italian", "it" },
            { "japanese", "ja" },
            { "portuguese", "pt" },
            { "russian", "ru" },
            { "spanish", "es" },
        };

        /// <summary>
        /// Lower-case English language names mapped to their two-letter codes.
        /// </summary>
        public Dictionary<string, string> Languages
        {
            get { return m_Languages; }
        }

        /// <summary>
        /// Translates text between two languages given by name; null when the service gives no
        /// translation.
        /// </summary>
        public string Translate(string text, string srclang, string destlang)
        {
            string url = ConfigurationManager.AppSettings["TranslatorUrl"] +
                "?v=1.0&q=" + Uri.EscapeDataString(text) +
                "&langpair=" + Languages[srclang.ToLower()] + "|" + Languages[destlang.ToLower()];

            string json;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                json = client.DownloadString(url);

            var answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            var data = answer["responseData"] as Dictionary<string, object>;
            if (Convert.ToInt32(answer["responseStatus"]) != 200 || data == null)
                return null;
            return (string)data["translatedText"];
        }
    }
}
