/*
 * Scans a QIF file for category names and account name/type pairs, and returns them as two sorted
 * lists. Read dispatches on header lines that start with '!'. Each section reader consumes lines
 * until it meets another header, which it returns for Read to dispatch without reading a new line,
 * or until the section ends, when it returns null and Read reads on. Account fields are shared by
 * the plain "!Account" section and the auto-switch account list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QifUtility
{
    public class QifReader
    {
        public QifReader()
        {
        }

        /// <summary>
        /// Both lists are always created, so a missing file yields two empty lists. Any exception
        /// ends reading silently and skips the sort, leaving the entries gathered so far in file
        /// order.
        /// </summary>
        public void Read(string path, out List<string> categories, out List<Tuple<string, string>> accounts)
        {
            categories = new List<string>();
            accounts = new List<Tuple<string, string>>();
            if (File.Exists(path))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(File.OpenRead(path)))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            // The inner loop lets a header returned by a section reader be handled
                            // at once. A null or empty line ends it so the outer loop fetches the
                            // next line.
                            while (!string.IsNullOrEmpty(line))
                            {
                                switch (line)
                                {
                                    case "!Type:Cat":
                                        line = ReadCategoryList(reader, categories);
                                        break;

                                    case "!Option:AutoSwitch":
                                        line = ReadAccountList(reader, accounts);
                                        break;

                                    case "!Account":
                                        line = ReadAccountFeilds(reader, accounts);
                                        break;

                                    // Other headers, such as transaction types, are skipped. Their
                                    // body lines are then read one by one and ignored unless one
                                    // exactly matches a handled header.
                                    default:
                                        line = string.Empty;
                                        continue;
                                }
                            }
                        }
                    }
                    categories.Sort();
                    // Tuples sort by name, then by type.
                    accounts.Sort();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds the text after the leading 'N' of each line to categories, ignoring other field
        /// lines and '^'. Returns the next header so Read can dispatch it, or null at end of
        /// stream.
        /// </summary>
        private string ReadCategoryList(StreamReader reader, List<string> categories)
        {
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    switch (line[0])
                    {
                        case '!':
                            return line;

                        case 'N':
                            categories.Add(line.Substring(1));
                            break;

                        default:
                            continue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the auto-switch block. "!Account" headers inside it are handed to
        /// ReadAccountFeilds. "!Clear:AutoSwitch" ends the block with null, and any other header is
        /// returned to the caller.
        /// </summary>
        private string ReadAccountList(StreamReader reader, List<Tuple<string, string>> accounts)
        {
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                while (!string.IsNullOrEmpty(line))
                {
                    switch (line)
                    {
                        case "!Clear:AutoSwitch":
                            return null;

                        case "!Account":
                            line = ReadAccountFeilds(reader, accounts);
                            // The header returned by ReadAccountFeilds is checked again in this
                            // inner loop rather than replaced by a new read.
                            continue;

                        default:
                            if (line[0] == '!')
                            {
                                return line;
                            }
                            break;
                    }
                    // Non-header lines are ignored, and clearing the line makes the outer loop
                    // read the next one.
                    line = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects 'N' (name) and 'T' (type) fields. Each '^' closes a record and adds the pair if
        /// both are non-empty and not already listed, so a repeated account appears once. Fields
        /// seen without a closing '^' are dropped when a header or end of stream is reached.
        /// </summary>
        private string ReadAccountFeilds(StreamReader reader, List<Tuple<string, string>> accounts)
        {
            string name = null;
            string type = null;

            void addAccount()
            {
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(type) && !accounts.Any(x => x.Item1 == name && x.Item2 == type))
                {
                    accounts.Add(new Tuple<string, string>(name, type));
                }

                // Resetting after every '^' keeps one record's name from pairing with the next
                // record's type.
                name = null;
                type = null;
            }

            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    switch (line[0])
                    {
                        case '^':
                            addAccount();
                            continue;

                        case '!':
                            return line;

                        case 'N':
                            name = line.Substring(1);
                            continue;

                        case 'T':
                            type = line.Substring(1);
                            continue;

                        default:
                            continue;
                    }
                }
            }
            return null;
        }
    }
}
