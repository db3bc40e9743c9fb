/*
 * Translates text through Translator, with the target language taken from a trailing "into/in/to
 * <language>" clause and defaulting to english. GetLanguagesAndText parses args for GetDescription
 * and SubExecute. When no text remains after the clause is removed, the last string captured by
 * ClipboardManager is used instead. AutoComplete uses the same trailing-clause pattern to offer
 * each language Translator knows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Blur.CommandLineControl;

namespace Blur.Commands
{
    public class TranslateCommand : Command
    {
        /// <summary>
        /// Matches a space, then into, in or to, at least one whitespace character, and a possibly
        /// empty run of letters or underscores ending the input; "hola to spanish" gives lang
        /// "spanish", and "sound in " matches with an empty lang.
        /// </summary>
        private static readonly Regex DestRegex = new Regex(@" (into|in|to)[\s]+(?<lang>[a-zA-Z_]*)$", RegexOptions.Compiled);

        public TranslateCommand(string[] names) : base(names) { }

        public override string GetDescription(string args)
        {
            string srclang, destlang, text;

            if (GetLanguagesAndText(args, out srclang, out destlang, out text))
            {
                string fromDesc = "", intoDesc = "";

                // The "unknown" placeholder and empty values are left out; other names get a
                // capital first letter, so "german" reads "German".
                if (!String.IsNullOrEmpty(srclang) && srclang != "unknown")
                    fromDesc = " from " + Char.ToUpper(srclang[0]) + srclang.Substring(1);

                if (!String.IsNullOrEmpty(destlang) && destlang != "unknown")
                    intoDesc = " into " + Char.ToUpper(destlang[0]) + destlang.Substring(1);

                return "Translates \"" + text + "\"" + fromDesc + intoDesc + ".";
            }
            
            return "Translates a piece of text.";
        }

        public override bool SubExecute(string args, out string userResponse)
        {
            userResponse = null;

            string srclang, destlang, text;

            if (GetLanguagesAndText(args, out srclang, out destlang, out text))
            {
                // The translated string becomes the user response, and success is reported
                // whenever usable text was found.
                userResponse = Translator.Instance.Translate(text, srclang, destlang);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when both the args (after the language clause is removed) and the
        /// clipboard capture are empty.
        /// </summary>
        private bool GetLanguagesAndText(string args, out string srclang, out string destlang, out string text)
        {
            text = "";
            srclang = "unknown";
            destlang = "english";

            Match destmatch = DestRegex.Match(args);

            if (destmatch.Success)
            {
                destlang = destmatch.Groups["lang"].Value;
                // Example: "good morning into german" matches at index 12, so destlang is "german"
                // and the text becomes "good morning".
                args = args.Substring(0, destmatch.Index).Trim();
            }

            if (args != "")
            {
                text = args;
                return true;
            }
            else if (!string.IsNullOrEmpty(ClipboardManager.CapturedString))
            {
                text = ClipboardManager.CapturedString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: "sound in fr" matches with lang "fr" at index 9, so textBeforeLang is "sound in
        /// " and each language such as "french" is offered as "sound in french".
        /// </summary>
        public override List<Suggestion> AutoComplete(string commandAlias, string text)
        {
            // cases:
            // translate.. sound -> /translate{sound}
            // translate.. sound in -> /translate{foo sound in} + Suggestions with each lang
            Match destmatch = DestRegex.Match(text);

            if (destmatch.Success)
            {
                string destlang = destmatch.Groups["lang"].Value;
                string textBeforeLang = text;

                // With an empty lang there is no partial name to cut off, and the text is kept
                // whole.
                if (destmatch.Groups["lang"].Length > 0)
                    textBeforeLang = textBeforeLang.Remove(destmatch.Groups["lang"].Index);

                // do suggestions

                return new List<Suggestion>(Translator.Instance.Languages.Keys.Select(lang =>
                    new Suggestion(this, lang, destmatch.Groups["lang"].Value, commandAlias + textBeforeLang, textBeforeLang + lang, 1)));
            }

            // No suggestions are offered until a trailing language clause is typed.
            return new List<Suggestion>();
        }
    }
}
