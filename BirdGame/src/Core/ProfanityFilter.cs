using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BirdGame.Core
{
    /// <summary>
    /// This allocates a lot of memory, but afterwards string sizes should always be short?
    /// Maybe there should be a threshold to optimize from speed to lower memory allocation usage
    /// but I don't think it will be necessary at this size
    /// </summary>
    public class ProfanityFilter
    {
        private readonly Regex _regex;


        public ProfanityFilter(string steamLocaleName)
        {
            IEnumerable<string> lineAggregator = new List<string>();

            lineAggregator = lineAggregator.Concat(GameConstants.ReadTextResourceFileLines($"res://ProfanityRegex/{steamLocaleName}/{steamLocaleName}-banned.txt"));
            lineAggregator = lineAggregator.Concat(GameConstants.ReadTextResourceFileLines($"res://ProfanityRegex/{steamLocaleName}/{steamLocaleName}-profanity.txt"));
            lineAggregator = lineAggregator.Concat(GameConstants.ReadTextResourceFileLines($"res://ProfanityRegex/all.txt"));

            // Each non-blank line is treated as a regex fragment and wrapped in word boundaries,
            // so "ass" will not match inside "class". Blank lines are dropped because an empty
            // alternative would match everything.
            var regexString = string.Join("|", lineAggregator
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => @"\b(?:" + line + @")\b"));  // \b - do not allow matching substrings, only whole words

            // One combined pattern, case-insensitive and compiled once, so each check is a single
            // pass over the sample.
            _regex = new Regex(regexString, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }


        /// <summary>
        /// With no locale, _regex stays null, so nothing is reported as profane and text is
        /// returned unchanged.
        /// </summary>
        public ProfanityFilter()
        {
        }


        public bool ContainsProfanity(string sample) => _regex?.IsMatch(sample) ?? false;


        /// <summary>
        /// Every whole-word match becomes one bird emoji, whatever its length.
        /// </summary>
        public string FilterProfanity(string sample) => _regex?.Replace(sample, "🐦") ?? sample;
    }
}
