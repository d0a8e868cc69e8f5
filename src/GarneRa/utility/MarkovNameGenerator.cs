/*
 * Generates made-up names from sample names with a character Markov chain. The constructor cleans
 * the samples and maps each run of order letters to every letter that follows it in them, repeats
 * included, so frequent successors are picked more often. NextName seeds a name with a random run
 * from a random sample and grows it letter by letter to that sample's length. It then fixes the
 * capitals and retries until the name is one not handed out before and long enough. Reset forgets
 * the handed-out names.
 */
namespace GarneRa.utility
{
    using System;
    using System.Collections.Generic;

    public class MarkovNameGenerator
    {
        /// <summary>
        /// Names tried in a row for one new name before NextName gives up.
        /// </summary>
        private const int MAX_TRIES = 1000;

        private readonly Dictionary<string, List<char>> m_chains
            = new Dictionary<string, List<char>>();

        private readonly int m_minLength;
        private readonly int m_order;
        private readonly Random m_rnd = new Random();
        private readonly List<string> m_samples = new List<string>();
        private readonly List<string> m_used = new List<string>();

        public MarkovNameGenerator(IEnumerable<string> _sampleNames, int _order, int _minLength)
        {
            // Min of 1.
            if (_order < 1)
            {
                _order = 1;
            }

            // Min of 1.
            if (_minLength < 1)
            {
                _minLength = 1;
            }

            this.m_order = _order;
            this.m_minLength = _minLength;

            // Read the samples. 
            foreach (var commaSeparatedNames in _sampleNames)
            {
                // Each input string may hold several comma-separated names; all are trimmed and
                // uppercased, and those shorter than order + 1 letters are dropped.
                var sampleNames = commaSeparatedNames.Split(',');
                foreach (var sampleName in sampleNames)
                {
                    var cleaned = sampleName.Trim().ToUpper();

                    // Too short.
                    if (cleaned.Length < _order + 1)
                    {
                        continue;
                    }

                    this.m_samples.Add(cleaned);
                }
                
            
           }

            // Create the tokens.
            foreach (var sample in this.m_samples)
            {
                // Only runs that have a following letter are recorded, e.g. order 2 and ANNA give
                // AN -> N and NN -> A.
                for (var i = 0; i < sample.Length - _order; i++)
                {
                    var token = sample.Substring(i, _order);
                    List<char> chain;
                    if (this.m_chains.ContainsKey(token))
                    {
                        chain = this.m_chains[token];
                    }
                    else
                    {
                        chain = new List<char>();
                        this.m_chains[token] = chain;
                    }

                    chain.Add(sample[i + _order]);
                }
            }
        }

        public string NextName
        {
            get
            {
                // Don't allow duplicate names.
                string result;
                var tries = 0;
                do
                {
                    // Every name the samples allow may be handed out already, or all may be shorter
                    // than the minimum length.
                    if (tries++ >= MAX_TRIES)
                    {
                        throw new InvalidOperationException("No new name of at least " + this.m_minLength + " letters can be made from the samples.");
                    }

                    var index = this.m_rnd.Next(this.m_samples.Count);
                    // The chosen sample's own length sets the target length of the new name.
                    var length = this.m_samples[index].Length;
                    // The seed starts at an index below length - order, so at least one letter of
                    // the sample follows it; a sample of exactly order + 1 letters always seeds at
                    // 0.
                    result = this.m_samples[index].Substring(this.m_rnd.Next(0, this.m_samples[index].Length - this.m_order), this.m_order);
                    while (result.Length < length)
                    {
                        var token = result.Substring(result.Length - this.m_order, this.m_order);
                        var letter = this.GetLetter(token);
                        // '?' means the run never had a successor in the samples, so the name ends
                        // early.
                        if (letter != '?')
                        {
                            result += this.GetLetter(token);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Handle spaces.
                    if (result.Contains(" "))
                    {
                        // Splitting drops empty parts, so repeated spaces collapse and leading or
                        // trailing spaces vanish; each word keeps its first letter and lowercases
                        // the rest.
                        var parts = result.Split(' ');
                        result = string.Empty;
                        for (var i = 0; i < parts.Length; i++)
                        {
                            if (parts[i] == string.Empty)
                            {
                                continue;
                            }

                            if (parts[i].Length == 1)
                            {
                                parts[i] = parts[i].ToUpper();
                            }
                            else
                            {
                                parts[i] = parts[i].Substring(0, 1) + parts[i].Substring(1).ToLower();
                            }

                            if (result != string.Empty)
                            {
                                result += " ";
                            }

                            result += parts[i];
                        }
                    }
                    else
                    {
                        // The samples were uppercased, so this turns e.g. ANNA into Anna.
                        result = result.Substring(0, 1) + result.Substring(1).ToLower();
                    }

                }
                while (this.m_used.Contains(result) || result.Length < this.m_minLength);

                // Recorded so that later calls skip this name until Reset.
                this.m_used.Add(result);

                return result;
            }
        }

        public void Reset()
        {
            // Clears only the used list; the chains and samples stay.
            this.m_used.Clear();
        }

        private char GetLetter(string _token)
        {
            if (!this.m_chains.ContainsKey(_token))
            {
                return '?';
            }

            var chain = this.m_chains[_token];
            var random = this.m_rnd.Next(chain.Count);
            return chain[random];
        }
    }
}
