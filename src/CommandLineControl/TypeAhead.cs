/*
 * Builds and draws the type-ahead form of the entry line: a sequence of text parts, each marked as
 * typed by the user or as completion, drawn left to right in two colours. Each strategy splits the
 * prior, typed and list text into parts differently. It also sets whether the control preselects
 * the suggestion when it is first in the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Blur.CommandLineControl
{
    public class TypeAheadPart
    {
        public string Value { get; set; }
        public bool UserInput { get; set; }

        public TypeAheadPart(string value, bool userinput)
        {
            Value = value;
            UserInput = userinput;
        }
    }

    public class TypeAhead
    {
        private TypeAheadPart[] m_StringParts;
        private bool m_AutomaticListSelection;

        public TypeAhead(bool selection, params TypeAheadPart[] parts)
        {
            m_StringParts = parts;
            m_AutomaticListSelection = selection;
        }

        public bool AutomaticListSelection
        {
            get
            {
                return m_AutomaticListSelection;
            }
        }

        /// <summary>
        /// Parts are drawn on one line. After each part, X advances by that part's measured width,
        /// using the same flags and bounded by the rectangle size.
        /// </summary>
        public void Render(Graphics graphics, Font EntryFont, Color UserTextColor, Color TypeAheadColor, Rectangle rectangle, TextFormatFlags flags)
        {
            Point point = rectangle.Location;
            foreach (var part in m_StringParts)
            {
                var color = part.UserInput ? UserTextColor : TypeAheadColor;
                TextRenderer.DrawText(graphics, part.Value, EntryFont, point, color, flags);
                point.X += TextRenderer.MeasureText(graphics, part.Value, EntryFont, rectangle.Size, flags).Width;
            }
        }
    }

    public class TypeAheadStrategyNone : ITypeAheadStrategy
    {
        #region ITypeAheadStrategy Members

        public TypeAhead TypeAhead(string priorText, string autoCompleteText, string listText)
        {
            // Shows only what was typed, without completion, and asks for no preselection.
            return new TypeAhead(false,
                new TypeAheadPart(priorText, true),
                new TypeAheadPart(autoCompleteText, true));
        }

        #endregion
    }

    public class TypeAheadStrategyReplace : ITypeAheadStrategy
    {
        #region ITypeAheadStrategy Members

        public TypeAhead TypeAhead(string priorText, string autoCompleteText, string listText)
        {
            // The whole list text is shown in completion colour after the prior text, without
            // preselection.
            return new TypeAhead(false,
                new TypeAheadPart(priorText, true),
                new TypeAheadPart(listText, false));
        }

        #endregion
    }

    public class TypeAheadStrategyPrefix : ITypeAheadStrategy
    {
        #region ITypeAheadStrategy Members

        public TypeAhead TypeAhead(string priorText, string autoCompleteText, string listText)
        {
            // The typed text keeps its own case, and only the rest of the list text is shown as
            // completion. Example: "goo" with "google" gives "goo" plus "gle". The list text must
            // be at least as long as the typed text.
            return new TypeAhead(true,
                new TypeAheadPart(priorText, true),
                new TypeAheadPart(autoCompleteText, true),
                new TypeAheadPart(listText.Substring(autoCompleteText.Length), false));
        }

        #endregion
    }

    public class TypeAheadStrategySubstring : ITypeAheadStrategy
    {
        #region ITypeAheadStrategy Members

        public TypeAhead TypeAhead(string priorText, string autoCompleteText, string listText)
        {
            // Finds the typed text without regard to case. Example: "google" with "oog" gives
            // prefix "g", typed "oog" and suffix "le".
            var prefix = listText.Substring(0, listText.ToLower().IndexOf(autoCompleteText.ToLower()));
            var suffix = listText.Substring(prefix.Length + autoCompleteText.Length);
            return new TypeAhead(true,
                new TypeAheadPart(priorText, true),
                new TypeAheadPart(prefix, false),
                new TypeAheadPart(autoCompleteText, true),
                new TypeAheadPart(suffix, false));
        }

        #endregion
    }
}
