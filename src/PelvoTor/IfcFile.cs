using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelvoTor
{
    partial class IfcFile : IDisposable
    {
        public IfcFile(string ifcFilename)
        {
            // OpenRead throws if the file cannot be opened. The stream is owned by the reader, so
            // closing the reader also closes it.
            var fileStream = File.OpenRead(ifcFilename);

            // A byte order mark, if present, overrides the UTF-8 default.
            m_reader = new StreamReader(fileStream, encoding: Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            // Both positions start at 0, so the buffer holds no characters read from the file yet.
            m_buff = new char[128];
            m_buffFillPos = 0;
            m_buffReadPos = 0;
        }

        public string Description { get; set; }

        public string Name { get; set; }

        public DateTimeOffset? TimeStamp { get; set; }

        public string Author { get; set; }

        public string Organization { get; set; }

        public string PreprocessorVersion { get; set; }

        public string OriginatingSystem { get; set; }

        public string Authorization { get; set; }

        public string Schema { get; set; }

        /// <summary>
        /// If either marker is missing before DATA; or the end of input, nothing is parsed and the
        /// properties stay unset. Entities other than the three known ones are skipped, because the
        /// next ReadHeaderItem scans past their text to the following FILE_.
        /// </summary>
        public void ParseHeader()
        {
            if (ReadUntil(toMatch: "ISO-10303-21;", failIf: new[] { "DATA;" }))
            {
                if (ReadUntil(toMatch: "HEADER;", failIf: new[] { "DATA;" }))
                {
                    var str = ReadHeaderItem();

                    if (!string.IsNullOrEmpty(str))
                    {
                        do
                        {
                            const string FILE_DESCRIPTION = "FILE_DESCRIPTION";
                            const string FILE_NAME = "FILE_NAME";
                            const string FILE_SCHEMA = "FILE_SCHEMA";

                            if (string.Equals(str, FILE_DESCRIPTION, StringComparison.OrdinalIgnoreCase))
                            {
                                ParseHeader_Description();
                            }
                            else if (string.Equals(str, FILE_NAME, StringComparison.OrdinalIgnoreCase))
                            {
                                ParseHeader_Name();
                            }
                            else if (string.Equals(str, FILE_SCHEMA, StringComparison.OrdinalIgnoreCase))
                            {
                                ParseHeader_Schema();
                            }

                            str = ReadHeaderItem();
                        } while (!string.IsNullOrEmpty(str));
                    }
                }
            }
        }

        private static bool TestString(String a, String b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns '\0' when CheckBuffer reports no more input, so callers treat '\0' as end of
        /// file.
        /// </summary>
        private char NextChar()
        {
            if (!CheckBuffer())
            {
                return '\0';
            }

            var i = m_buffReadPos++;
            return m_buff[i];
        }

        /// <summary>
        /// The next character without consuming it, refilling the buffer first; '\0' at end of
        /// input.
        /// </summary>
        private char PeekChar()
        {
            return CheckBuffer() ? m_buff[m_buffReadPos] : '\0';
        }

        /// <summary>
        /// Returns the first character that is neither whitespace nor part of a comment. A '/' that
        /// is not followed by '*' is returned as an ordinary character, and an unterminated comment
        /// yields '\0'.
        /// </summary>
        private char NextCharConsumeComments()
        {
            var c = NextChar();
            while (c != '\0')
            {
                if (Char.IsWhiteSpace(c))
                {
                    // Afterwards c holds the first non-whitespace character, which the comment
                    // check below examines.
                    while (Char.IsWhiteSpace(c = NextChar()))
                    {
                    }
                }

                if (c == '/')
                {
                    // Check next character to see whether this is a comment
                    if (PeekChar() == '*')
                    {
                        // Consume comment, reset to next non-consumed character
                        if (!ConsumeComments())
                        {
                            return '\0';
                        }

                        // The loop repeats with the character after the comment, so that
                        // whitespace or another comment is skipped too.
                        c = NextChar();
                        continue;
                    }
                }

                break;
            }
            return c;
        }

        /// <summary>
        /// Throws a plain Exception when the next significant character is not the expected one.
        /// </summary>
        private void AssertNext(char c)
        {
            char n = NextCharConsumeComments();
            if (n != c)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Accumulates significant characters and checks whether the text ends with toMatch
        /// (case-insensitive) before checking the failIf markers. Because whitespace and comments
        /// are dropped, "HEADER ;" still matches HEADER;. Returns false at the end of input.
        /// </summary>
        private bool ReadUntil(string toMatch, string[] failIf)
        {
            var sb = new StringBuilder();
            for (char c = NextCharConsumeComments(); c != '\0'; c = NextCharConsumeComments())
            {
                sb.Append(c);
                var str = sb.ToString();

                if (str.EndsWith(toMatch, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                for (int i = 0; i < failIf.Length; ++i)
                {
                    if (str.EndsWith(failIf[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs after the '/' has been consumed and the '*' only peeked, so the first NextChar
        /// reads that '*'. Scans adjacent pairs until a '*' is followed by '/', and returns false
        /// if the input ends first.
        /// </summary>
        private bool ConsumeComments()
        {
            for (char c = NextChar(); c != '\0'; )
            {
                char previous = c;
                c = NextChar();
                if (previous == '*' && c == '/')
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ReadUntil consumes the "FILE_" prefix, so it is added back here. Reading then continues
        /// up to the '(', which is consumed, leaving the entity's parser at its first attribute;
        /// "FILE_NAME (" yields "FILE_NAME". Returns null at ENDSEC;, DATA; or the end of input.
        /// </summary>
        private string ReadHeaderItem()
        {
            string[] failIf = { "ENDSEC;", "DATA;" };

            if (!ReadUntil("FILE_", failIf))
            {
                return null;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("FILE_");

            for (char c = NextCharConsumeComments(); c != '\0'; c = NextCharConsumeComments())
            {
                if (c == '(')
                {
                    return sb.ToString().Trim();
                }

                sb.Append(c);
            }

            return null;
        }

        /// <summary>
        /// FILE_DESCRIPTION holds a list of descriptions and an implementation level. The list is
        /// joined with ", ", and the level is read and discarded. A missing comma between them
        /// throws.
        /// </summary>
        private void ParseHeader_Description()
        {
            char separator;

            List<string> items = ParseStringList();

            string description = string.Join(", ", items);
            Description = description;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // Implementation level
            var _ = ParseString();
        }

        /// <summary>
        /// FILE_NAME attributes are read in a fixed order: name, time stamp, author list,
        /// organization list, preprocessor version, originating system and authorization. Each
        /// comma is checked and throws when absent. The closing ')' is left for the next
        /// header-item scan to skip.
        /// </summary>
        private void ParseHeader_Name()
        {
            char separator;

            string name = ParseString();
            Name = name;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // TimeStamp
            string timestr = ParseString();

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // Author
            List<string> authorItems = ParseStringList();

            string author = string.Join(", ", authorItems);
            Author = author;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // Organization
            List<string> orgItems = ParseStringList();

            string org = string.Join(", ", orgItems);
            Organization = org;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // PreprocessorVersion
            string preprocessor = ParseString();
            PreprocessorVersion = preprocessor;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // OriginatingSystem
            string origsys = ParseString();
            OriginatingSystem = origsys;

            separator = NextCharConsumeComments();
            if (separator != ',')
            {
                throw new Exception();
            }

            // Authorization
            string authorization = ParseString();
            Authorization = authorization;

            DateTimeOffset timestamp;
            // TimeStamp is set only when TryParse accepts the text; otherwise it keeps its
            // previous value.
            if (DateTimeOffset.TryParse(timestr, out timestamp))
            {
                TimeStamp = timestamp;
            }
        }

        /// <summary>
        /// Only the schema list is read; the rest of the entity is skipped by the next scan.
        /// </summary>
        private void ParseHeader_Schema()
        {
            List<string> items = ParseStringList();

            string schema = string.Join(", ", items);
            Schema = schema;
        }

        /// <summary>
        /// '$' (unset) and any other non-quote character give an empty string; that character is
        /// still consumed. Inside quotes, raw NextChar is used so spaces are kept. A doubled quote
        /// stands for one quote, so 'It''s' becomes It's, and a doubled backslash becomes one. An
        /// unterminated string gives an empty string.
        /// </summary>
        private string ParseString()
        {
            char c = NextCharConsumeComments();

            if (c == '$')
            {
                return String.Empty;
            }
            else if (c == '\'')
            {
                StringBuilder sb = new StringBuilder();
                for (char ch = NextChar(); ch != '\0'; ch = NextChar())
                {
                    if (ch == '\'')
                    {
                        char nch = PeekChar();
                        if (nch != '\'')
                        {
                            return sb.ToString().Replace("\\\\", "\\");
                        }
                        // If we're here, consume new char (second quote). Otherwise, only consume first quote.
                        m_buffReadPos++;
                    }

                    sb.Append(ch);
                }

                return String.Empty;
            }

            return String.Empty;
        }

        /// <summary>
        /// '$' and an immediate "()" give an empty list; ('a','b') gives [a, b]. Items are read
        /// while commas separate them, and parsing stops at ')' or at any other character. Any
        /// other opening character gives an empty list.
        /// </summary>
        private List<string> ParseStringList()
        {
            List<string> items = new List<string>();

            char c = NextCharConsumeComments();
            if (c == '$')
            {
                return items;
            }
            else if (c == '(')
            {
                if (PeekChar() == ')')
                {
                    NextChar();
                    return items;
                }
                else
                {
                    string i = ParseString();
                    items.Add(i);

                    char nc = NextCharConsumeComments();
                    if (nc != ')')
                    {
                        while (nc == ',')
                        {
                            i = ParseString();
                            items.Add(i);

                            nc = NextCharConsumeComments();
                            if (nc == ')')
                            {
                                break;
                            }
                        }
                    }

                    return items;
                }
            }

            return items;
        }


        /// <summary>
        /// Both branches close the reader.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            else
            {
                this.CloseImpl();
            }
        }

        public void Dispose()
        {
            Dispose(true /*disposing=true*/);
            GC.SuppressFinalize(this);
        }

        private void Close()
        {
            this.CloseImpl();
        }

        private void CloseImpl()
        {
            if (m_reader != null)
            {
                m_reader.Close();
            }
        }

        private System.IO.StreamReader m_reader;

        /// <summary>
        /// Holds 128 characters at a time; m_buffReadPos indexes the next unread character.
        /// </summary>
        private char[] m_buff;
        private int m_buffFillPos;
        private int m_buffReadPos;
    }
}
