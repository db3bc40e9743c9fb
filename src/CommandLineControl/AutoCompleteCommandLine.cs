/*
 * A self-drawn command line that reads keystrokes itself, keeps Text as the typed command and
 * rebuilds a sorted suggestion list on every text change. Painting shows a help prompt when
 * inactive. When active it shows the matched command's description, the entry line with a blinking
 * underline or two-colour type-ahead, and a scrolling window of suggestions. Up and Down walk
 * either the command history or the suggestions. SendExecute resolves the selection or typed text
 * to a command and runs it on a worker thread. CommandSource must be set before text changes,
 * because rebuilding suggestions reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blur.CommandLineControl
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class AutoCompleteCommandLine : UserControl
    {
        /// <summary>
        /// Every draw and measure call uses the same flags, so measured widths match what is drawn:
        /// text past the edge is cut with an ellipsis, with no padding.
        /// </summary>
        private const TextFormatFlags STRING_DRAWING_FLAGS = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding;
        private List<Suggestion> m_AutoComplete;
        /// <summary>
        /// -1 means no suggestion is selected and the typed text is used literally; otherwise it
        /// indexes m_AutoComplete.
        /// </summary>
        private int m_SelectedIndex = -1;
        /// <summary>
        /// First suggestion shown in the list; the visible window covers m_DisplayItemCount entries
        /// from here.
        /// </summary>
        private int m_DisplayIndex;
        private int m_DisplayItemCount = 4;
        /// <summary>
        /// Equals m_CommandHistory.Count when not browsing history; any smaller value means Up and
        /// Down step through the history instead of the suggestions.
        /// </summary>
        private int m_HistoryIndex;
        private List<string> m_CommandHistory = new List<string>();

        /// <summary>
        /// Chooses between the entry view and the help prompt when painting; the cursor timer only
        /// repaints while this is set.
        /// </summary>
        private bool m_Active;
        private bool m_CursorVisible;
        private Timer m_CursorFlashTimer = new Timer();
        private ICommandSource m_CommandSource;

        public AutoCompleteCommandLine()
        {
            InitializeComponent();

            // Decrease problems with flashing when updating text rapidly
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            this.Text = "";
            FeedbackText = "";

            UserResponse = new UserResponse();

            DescriptionColor = Color.FromArgb(193, 255, 70);
            EntryColor = Color.White;
            TypeAheadColor = Color.FromArgb(153, 238, 50);
            SuggestionColor = Color.FromArgb(153, 238, 50);
            SelectionColor = Color.Gray;

            DescriptionFont = new Font("Tahoma", 14);
            EntryFont = new Font("Tahoma", 18);
            SuggestionFont = new Font("Tahoma", 12, FontStyle.Bold);

            m_AutoComplete = new List<Suggestion>();

            KeyPress += new KeyPressEventHandler(OnKeyPress);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_CursorFlashTimer.Interval = 500;
            m_CursorFlashTimer.Tick += new EventHandler(m_CursorFlashTimer_Tick);
            m_CursorFlashTimer.Start();
        }

        /// <summary>
        /// Claiming every key as an input key sends arrows, Tab and similar keys to KeyDown instead
        /// of letting the form use them for focus navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                AdvanceSelection();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up)
            {
                RetreatSelection();
                e.Handled = true;
            }
            else
            {
                // Keys with Ctrl, Alt or Shift are left for default processing; all others are
                // marked handled here.
                if (e.Control || e.Alt || e.Shift)
                    e.Handled = false;
                else
                    e.Handled = true;
            }
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace only removes the last character because the editor has no cursor
            // position.
            if (e.KeyChar == '\b')
            {
                // Backspace on empty text does nothing but is still marked handled.
                if (Text.Length > 0)
                    Text = Text.Substring(0, Text.Length - 1);
                e.Handled = true;
            }
            else if (e.KeyChar >= ' ' && e.KeyChar <= '~')
            {
                if (e.KeyChar == ' ')
                {
                    // if pressing space, check to see if current command has a 
                    //  parameter stage, otherwise pressing space is the same as
                    //  selecting the current option and advancing.
                    var autoComplete = AutoComplete(Text + ' ');
                    // If the first suggestion for the text plus a space is neither Exact nor
                    // Prefix, the selected suggestion replaces the typed text before the space is
                    // added. Example: with "goo" typed and "google" selected, and no suggestion
                    // matching "goo " by prefix, Text becomes "google" and then "google ".
                    if (autoComplete.First().MatchClass != MatchClass.Exact && autoComplete.First().MatchClass != MatchClass.Prefix)
                        Text = AutoAppend();
                }

                // Each assignment to Text raises OnTextChanged, which rebuilds the suggestions and
                // resets the selection.
                Text += e.KeyChar;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Toggles every 500 ms; only an active control repaints, so the prompt view never shows
        /// the cursor.
        /// </summary>
        void m_CursorFlashTimer_Tick(object sender, EventArgs e)
        {
            m_CursorVisible = !m_CursorVisible;
            if (m_Active)
                Invalidate();
        }

        // Command AutoComplete and Textual input go hand-in-hand so its easier
        //  to implement them all in a single control.
        public ICommandSource CommandSource
        {
            get
            {
                return m_CommandSource;
            }
            set
            {
                m_CommandSource = value;
                // Assigning a source at once rebuilds the suggestions for the current text.
                if (m_CommandSource != null)
                    OnTextChanged(null);
            }
        }

        public IUserResponse UserResponse { get; set; }

        public Color DescriptionColor { get; set; }
        public Color EntryColor { get; set; }
        public Color TypeAheadColor { get; set; }
        public Color SuggestionColor { get; set; }

        public Font DescriptionFont { get; set; }
        public Font EntryFont { get; set; }
        public Font SuggestionFont { get; set; }

        /// <summary>
        /// Number of suggestion rows painted, and the window size AdvanceSelection scrolls by.
        /// </summary>
        public int DisplayItemCount 
        {
            get
            {
                return m_DisplayItemCount;
            }
            set
            {
                m_DisplayItemCount = value;
            }
        }

        // Displays various information about the start of auto completion
        //  and the data a command expects.
        // i.e: if you type 'google' and press space, you would get the View
        //  'Type: search term [results]
        //   > google 'search term'
        public string FeedbackText { get; private set; }

        public Color SelectionColor { get; set; }

        // Used to show help text if no commands have ben entered.
        public void Activate()
        {
            // Switches painting to the entry view; Deactivate returns it to the "Type:" prompt.
            m_Active = true;
            Invalidate();
        }

        public void Deactivate()
        {
            m_Active = false;
            Invalidate();
        }

        #region Command Helpers

        private bool GetCommand(out ICommand command, out string args)
        {
            string alias;
            return GetCommand(out command, out args, out alias);
        }

        /// <summary>
        /// A selected suggestion wins and supplies its command, parameters and primary name.
        /// Otherwise the trimmed text is parsed. On failure, commandAlias holds the trimmed typed
        /// text, so Execute can start it as a program.
        /// </summary>
        private bool GetCommand(out ICommand command, out string args, out string commandAlias)
        {
            if (m_SelectedIndex >= 0)
            {
                command = m_AutoComplete[m_SelectedIndex].Command;
                args = m_AutoComplete[m_SelectedIndex].Parameters;
                // The first name is used, so history records the command's primary name rather
                // than what was typed.
                commandAlias = command.Names.First();
                return true;
            }
            string text = Text.Trim();
            command = null;
            args = "";
            commandAlias = "";
            if (text == "")
                return false;
            if (!GetCommand(text, out command, out args, out commandAlias))
            {
                commandAlias = text;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The command is read on the UI thread, then runs on a worker thread so a slow command
        /// doesn't block the UI; all control updates go through Invoke. Exceptions inside are
        /// swallowed.
        /// </summary>
        private void Execute(Action switchBack)
        {
            ICommand command;
            string args, commandAlias;
            // The command is resolved before the thread starts, because resolving reads Text and
            // the selection, which belong to the UI thread.
            bool found = GetCommand(out command, out args, out commandAlias);
            new System.Threading.Thread(() =>
            {
                try
                {
                    string output;
                    if (!found)
                    {
                        // With no command matched, commandAlias holds the typed text, which is
                        // started as a program.
                        if (commandAlias != "")
                        {
                            switchBack();
                            string fileName = commandAlias,
                                arguments = "";
                            // Splits at the first space: "notepad a.txt" gives file "notepad" and
                            // arguments "a.txt". Text with no space is started with no arguments.
                            int firstSpace = fileName.IndexOf(' ');
                            if (firstSpace >= 0)
                            {
                                fileName = commandAlias.Remove(firstSpace).Trim();
                                arguments = commandAlias.Substring(firstSpace + 1).Trim();
                            }

                            try
                            {
                                System.Diagnostics.Process.Start(fileName, arguments);
                            }
                            catch (Exception)
                            {
                                // A failed start only beeps; the typed text is left in place.
                                System.Media.SystemSounds.Beep.Play();
                            }
                        }
                        return;
                    }

                    // Every command except SwitchCommand calls switchBack before it runs.
                    if (!(command is Commands.SwitchCommand))
                        switchBack();

                    Action action = () =>
                    {
                        // Set the display list back.
                        Text = "";
                        FeedbackText = "";
                        Invalidate();

                        #region Add To History
                        // A repeat of the latest entry is not added again. The index is moved past
                        // the end, so the next Up starts from the most recent entry.
                        if (m_CommandHistory.Count == 0 || commandAlias != m_CommandHistory.Last())
                            m_CommandHistory.Add(commandAlias);
                        m_HistoryIndex = m_CommandHistory.Count;
                        #endregion
                    };
                    // Invoke blocks the worker until the UI thread has cleared the input, so the
                    // command runs only after the entry is reset.
                    Invoke(action);

                    // Output is shown only when Execute returns true and output is not null, and
                    // it is shown on the UI thread.
                    if (command.Execute(args, out output) && output != null)
                        Invoke(new Action(() => { UserResponse.Show(output); }));
                }
                catch (Exception)
                {
                }

            })
            {
                Name = "Command Execution Thread"
            }.Start();
        }

        /// <summary>
        /// First tries the whole trimmed text as a key, with its case as typed. Then it tries
        /// lowercased prefixes that end at each successive run of spaces, and the rest becomes
        /// args. Example "google  cats dogs": the whole text fails, then search is "google  "
        /// (trimmed "google"), args "cats dogs". If that fails, the next try is "google  cats "
        /// with args "dogs". The shortest matching prefix wins, and commandAlias keeps its trailing
        /// spaces.
        /// </summary>
        public bool GetCommand(string text, out ICommand command, out string args, out string commandAlias)
        {
            text = text.TrimStart();
            command = null;
            args = "";
            commandAlias = "";
            if (text == "")
                return false;
            var commands = CommandSource.GetCommands();
            if (commands.ContainsKey(text.Trim()))
            {
                command = commands[text.Trim()];
                commandAlias = text.Trim();
                return true;
            }
            int pos = 0;
            while (pos >= 0)
            {
                int savedSpacePos = text.IndexOf(" ", pos);
                string search = text.ToLower();
                args = "";
                if (savedSpacePos >= 0)
                {
                    // Skips the whole run of whitespace, so args starts at the first non-space
                    // character.
                    while (savedSpacePos < text.Length && Char.IsWhiteSpace(text[savedSpacePos]))
                        savedSpacePos++;

                    search = text.Substring(0, savedSpacePos).ToLower();
                    args = text.Substring(savedSpacePos);
                }
                if (commands.ContainsKey(search.Trim()))
                {
                    command = commands[search.Trim()];
                    commandAlias = search;
                    return true;
                }
                // Stops when no further space exists or the whitespace reaches the end of the
                // text.
                pos = (savedSpacePos == -1 || savedSpacePos >= text.Length) ? -1 : savedSpacePos + 1;
            }
            return false;
        }

        #endregion

        public void DisplayFeedback(string feedback)
        {
            FeedbackText = feedback;
            Invalidate();
        }

        /// <summary>
        /// Collects suggestions from three sources. The first is the matched command's own
        /// completions, given its alias plus a space and the args. The second is the completions of
        /// every command that does not need its name typed, given the whole text. The third is one
        /// entry per command key, compared with the whole text. Suggestion.CompareTo then sorts the
        /// combined list.
        /// </summary>
        private List<Suggestion> AutoComplete(string current)
        {
            var suggestions = new List<Suggestion>();
            ICommand command;
            string args, commandAlias;
            if (GetCommand(current, out command, out args, out commandAlias))
                suggestions.AddRange(command.AutoComplete(commandAlias.Trim() + " ", args));
            var commands = CommandSource.GetCommands();
            foreach (var com in commands.Values)
                if (!com.NeedsCommandName)
                    suggestions.AddRange(com.AutoComplete("", current));
            foreach (var kvp in commands)
                suggestions.Add(new Suggestion(kvp.Value, kvp.Key, current, "", "", kvp.Value.Frequency));
            suggestions.Sort();
            return suggestions;
        }

        private void RetreatSelection()
        {
            // Up while browsing history moves to the older entry and stops at the oldest.
            if (m_HistoryIndex < m_CommandHistory.Count) // using command history
            {
                if (m_HistoryIndex > 0)
                {
                    --m_HistoryIndex;
                    Text = m_CommandHistory[m_HistoryIndex];
                }
            }
            else if (m_SelectedIndex <= -1)
            {
                if (m_CommandHistory.Count > 0)
                {
                    m_HistoryIndex = m_CommandHistory.Count - 1;
                    Text = m_CommandHistory[m_HistoryIndex];
                }
            }
            else
            {
                // Up from the first suggestion clears the selection, and the display window is
                // pulled back so the selection stays visible. Example: display 3, selection 3
                // gives selection 2 and display min(3, 2) = 2.
                m_SelectedIndex = Math.Max(m_SelectedIndex - 1, -1);
                m_DisplayIndex = Math.Max(Math.Min(m_DisplayIndex, m_SelectedIndex), 0);
            }
            Invalidate();
        }

        private void AdvanceSelection()
        {
            if (m_HistoryIndex < m_CommandHistory.Count) // using command history
            {
                // Down walks toward newer entries; stepping past the newest leaves history mode
                // and clears the text.
                if (m_HistoryIndex < m_CommandHistory.Count - 1)
                {
                    m_HistoryIndex++;
                    Text = m_CommandHistory[m_HistoryIndex];
                }
                else
                {
                    m_HistoryIndex++;
                    Text = "";
                }
            }
            else
            {
                // Selection stops at the last suggestion. The window scrolls so the selection is
                // its last row: with 4 rows and the selection at 4, display becomes max(0, 4 - 4 +
                // 1) = 1, showing entries 1 to 4.
                m_SelectedIndex = Math.Min(m_SelectedIndex + 1, m_AutoComplete.Count - 1);
                m_DisplayIndex = Math.Max(m_DisplayIndex, m_SelectedIndex - m_DisplayItemCount + 1);
                Invalidate();
            }
        }

        // If a value is on display, execute it, otherwise
        //  we are not in command mode so the ENTER key is
        //  irrelevent.
        public void SendExecute(Action switchBack)
        {
            // Without a command source, Enter does nothing.
            if (CommandSource != null)
                Execute(switchBack);
        }

        /// <summary>
        /// Returns the selected suggestion's prior text plus list text, or the typed text when
        /// nothing is selected.
        /// </summary>
        private string AutoAppend()
        {
            if (m_SelectedIndex < 0)
                return Text;
            return m_AutoComplete[m_SelectedIndex].FullText;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Perform autocompletion
            List<Suggestion> suggestions = AutoComplete(Text);
            // When nothing matches, the previous suggestion list is kept on display.
            if (suggestions.Count > 0)
                m_AutoComplete = suggestions;
            // We don't automatically list select anything if
            //  nothing has been typed yet.
            if (string.IsNullOrEmpty(Text))
            {
                m_DisplayIndex = 0;
                m_SelectedIndex = -1;
            }
            else
            {
                m_DisplayIndex = 0;
                // The first suggestion's type-ahead decides preselection: it is preselected for
                // the Exact, Prefix and Substring classes, but not for Other, whose Replace
                // strategy turns it off.
                if (m_AutoComplete.Count > 0 && m_AutoComplete[0].TypeAhead().AutomaticListSelection)
                    m_SelectedIndex = 0;
                else
                    m_SelectedIndex = -1;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int X = 10;
            int Y = 10;
            // The row heights come from a fixed sample string, so the layout does not shift with
            // what has been typed.
            string testString = "Testing.";
            Size textHeight = TextRenderer.MeasureText(e.Graphics, testString, DescriptionFont);
            string pre = ">";
            Size preSize = TextRenderer.MeasureText(e.Graphics, pre, DescriptionFont); // so it doesn't jump when we change fonts
            if (m_Active)
            {
                int top = Y;
                Size suggestionSize = TextRenderer.MeasureText(e.Graphics, testString, SuggestionFont);
                Size entrySize = TextRenderer.MeasureText(e.Graphics, testString, EntryFont);
                ICommand command;
                string args;
                string real;
                // The description line is drawn only when the text or selection resolves to a
                // command.
                if (GetCommand(out command, out args))
                {
                    if (command != null)
                        TextRenderer.DrawText(e.Graphics, command.GetDescription(args), DescriptionFont, new Rectangle(X, top, Width - X * 2, Height), DescriptionColor, STRING_DRAWING_FLAGS);
                }
                top += textHeight.Height;
                real = Text;
                // The measured width of the typed text places the cursor underline right after the
                // last character.
                var realSize = TextRenderer.MeasureText(e.Graphics, real, EntryFont, Size, STRING_DRAWING_FLAGS);
                TextRenderer.DrawText(e.Graphics, pre, EntryFont, new Rectangle(X, top, Width - X * 2, Height), EntryColor, STRING_DRAWING_FLAGS);
                // With no selection, the plain text and blinking underline are drawn; with a
                // selection, the type-ahead draws typed and completed parts in two colours.
                if (m_SelectedIndex < 0)
                {
                    TextRenderer.DrawText(e.Graphics, Text, EntryFont, new Rectangle(X + preSize.Width, top, Width - X * 2 - preSize.Width, Height), EntryColor, STRING_DRAWING_FLAGS);
                    if (m_CursorVisible)
                        using (var pen = new Pen(EntryColor, 2))
                            e.Graphics.DrawLine(pen, new PointF(X + preSize.Width + realSize.Width, top + entrySize.Height), new PointF(X + preSize.Width + realSize.Width + 10, top + entrySize.Height));
                }
                else
                    m_AutoComplete[m_SelectedIndex].TypeAhead().Render(e.Graphics, EntryFont, EntryColor, TypeAheadColor, new Rectangle(X + preSize.Width, top, Width - X * 2 - preSize.Width, Height), STRING_DRAWING_FLAGS);

                top += entrySize.Height;

                // Draws up to DisplayItemCount rows starting at m_DisplayIndex; the return ends
                // painting once the list runs out.
                for (int i = 0; i < m_DisplayItemCount; i++)
                {
                    var index = i + m_DisplayIndex;
                    if (index >= m_AutoComplete.Count)
                        return;
                    var p = new Point(X, top);
                    var s = new Size(Width - X * 2, this.Height);
                    // only show the highlight if we have actually selected something.
                    if (index == m_SelectedIndex)
                    {
                        // The highlight height is the measured height of the selected row's text.
                        var rs = TextRenderer.MeasureText(m_AutoComplete[index].ListText, SuggestionFont, s, STRING_DRAWING_FLAGS);
                        s.Height = rs.Height;
                        using (var brush = new SolidBrush(SelectionColor))
                            e.Graphics.FillRectangle(brush, new RectangleF(p, s));
                    }
                    TextRenderer.DrawText(e.Graphics, m_AutoComplete[index].ListText, SuggestionFont, new Rectangle(p, s), SuggestionColor, STRING_DRAWING_FLAGS);
                    top += suggestionSize.Height;
                }
            }
            else
            {
                // The inactive view shows the "Type:" prompt and the feedback text; the active
                // view never draws FeedbackText.
                int top = Y + textHeight.Height;
                TextRenderer.DrawText(e.Graphics, "Type:", DescriptionFont, new Rectangle(X + preSize.Width, top, Width - X * 2, Height), DescriptionColor, STRING_DRAWING_FLAGS);
                top += textHeight.Height;
                TextRenderer.DrawText(e.Graphics, pre, EntryFont, new Rectangle(X, top, Width - X * 2, Height), EntryColor, STRING_DRAWING_FLAGS);
                TextRenderer.DrawText(e.Graphics, FeedbackText, EntryFont, new Rectangle(X + preSize.Width, top, Width - X * 2, Height), EntryColor, STRING_DRAWING_FLAGS);
            }
        }
    }
}
