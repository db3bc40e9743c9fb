/*
 * One autocomplete entry holding its command, the list text, the typed text it was matched
 * against, any leading text, parameters and a priority. The constructor compares list text and
 * typed text without regard to case, and picks a match class and a type-ahead strategy. Sorting
 * orders by match class, then by descending priority.
 */
using System;
using System.Linq;

namespace Blur.CommandLineControl
{
    public class Suggestion : IComparable
    {
        private ICommand m_Command;
        private string m_ListText;
        private string m_PriorText;
        private string m_AutoCompleteText;
        private string m_Parameters;
        
        private int m_Priority;
        private ITypeAheadStrategy m_Strategy;
        private MatchClass m_MatchClass;

        public Suggestion(ICommand command, string listText, string autoCompleteText, string priorText, string parameters, int priority)
        {
            m_Command = command;
            m_ListText = listText;
            m_AutoCompleteText = autoCompleteText;
            m_Parameters = parameters;
            m_PriorText = priorText;
            m_Priority = priority;

            string lowerListText = m_ListText.ToLower();
            string lowerAutoCompleteText = m_AutoCompleteText.ToLower();

            // The checks run in this order: equal text gives Exact, then a nonempty typed text
            // that starts the list text gives Prefix, then containment gives Substring, else
            // Other. Empty typed text with a nonempty list text counts as Substring, since every
            // string contains "". Example: "google" against "oog" is Substring.
            if (lowerListText == lowerAutoCompleteText)
            {
                m_Strategy = new TypeAheadStrategyPrefix();
                m_MatchClass = MatchClass.Exact;
            }
            else if (lowerAutoCompleteText != "" && lowerListText.StartsWith(lowerAutoCompleteText))
            {
                m_Strategy = new TypeAheadStrategyPrefix();
                m_MatchClass = MatchClass.Prefix;
            }
            else if (lowerListText.Contains(lowerAutoCompleteText))
            {
                m_Strategy = new TypeAheadStrategySubstring();
                m_MatchClass = MatchClass.Substring;
            }
            else
            {
                m_Strategy = new TypeAheadStrategyReplace();
                // For Other, the caller's priority is replaced by the longest-common-subsequence
                // length. For example, "google" against "gogl" gives 4.
                m_Priority = LongestCommonSubsequence(lowerListText, lowerAutoCompleteText);
                m_MatchClass = MatchClass.Other;
            }
        }

        /// <summary>
        /// Dynamic programming in which matrix[i, j] holds the subsequence length for the first i
        /// characters of a and the first j of b; the answer is the bottom-right cell.
        /// </summary>
        private int LongestCommonSubsequence(string a, string b) 
        {
            int alength = a.Length;
            int blength = b.Length;
            // Create a matrix filled with zeros of size [alength+1 * blength+1].
            int[,] matrix = new int[alength + 1, blength + 1];
            // Initialize the first row and column of the matrix to 0;
            for (int i = 0; i <= alength; i++)
                matrix[i, 0] = 0;
            for (int j = 0; j <= blength; j++)
                matrix[0, j] = 0;

            for (int i = 1; i <= alength; i++)
                for (int j = 1; j <= blength; j++)
                {
                    if (a[i - 1] == b[j - 1])
                        matrix[i, j] = matrix[i - 1, j - 1] + 1;
                    else
                        matrix[i, j] = Math.Max(matrix[i, j - 1], matrix[i - 1, j]);
                }
            return matrix[alength, blength];
        }

        public MatchClass MatchClass
        {
            get 
            {
                return m_MatchClass;
            }
        }

        public TypeAhead TypeAhead()
        {
            return m_Strategy.TypeAhead(m_PriorText, m_AutoCompleteText, m_ListText);
        }

        public string ListText
        {
            get
            {
                return m_ListText;
            }
        }
        
        /// <summary>
        /// The text that replaces the entry when a selection is auto-appended.
        /// </summary>
        public string FullText { get { return m_PriorText + m_ListText; } }

        public ICommand Command { get { return m_Command; } }
        public string Parameters { get { return m_Parameters; } }

        /// <summary>
        /// Match classes order by their declared enum values, and within a class higher priority
        /// sorts first. A non-Suggestion argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as Suggestion;
            if(other == null)
                throw new ArgumentException();
            if(this == other)
                return 0;
            if(m_MatchClass != other.m_MatchClass)
                return m_MatchClass.CompareTo(other.m_MatchClass);
            return other.m_Priority.CompareTo(m_Priority);
        }
    }
}
