// Stands in for the LanguageDetection package's LanguageDetector (AddAllLanguages, Detect, DetectAll):
// detection is handed on to SearchPioneer.Lingua; languages are given as two-letter ISO 639-1 codes.
using System.Collections.Generic;
using System.Linq;
using Lingua;

namespace LanguageDetection
{
    public class DetectedLanguage
    {
        public string Language { get; set; }
        public double Probability { get; set; }
    }

    public class LanguageDetector
    {
        /// <summary>Languages whose probability is below this are left out of DetectAll.</summary>
        private const double MinimumProbability = 0.1;
        private readonly HashSet<Language> languages = new();
        private Lingua.LanguageDetector detector;

        public void AddAllLanguages()
        {
            languages.UnionWith(Enum.GetValues<Language>().Where(x => x != Language.Unknown));
            detector = null;
        }

        /// <summary>The most probable language's code, or null when none is found.</summary>
        public string Detect(string text) => DetectAll(text).Select(x => x.Language).FirstOrDefault();

        /// <summary>The languages found in text, most probable first, each with its probability (0 to 1).</summary>
        public IEnumerable<DetectedLanguage> DetectAll(string text)
        {
            if (languages.Count == 0) AddAllLanguages();
            detector ??= LanguageDetectorBuilder.FromLanguages(languages.ToArray()).Build();
            return detector.ComputeLanguageConfidenceValues(text ?? "")
                .Where(x => x.Key != Language.Unknown && x.Value >= MinimumProbability)
                .OrderByDescending(x => x.Value)
                .Select(x => new DetectedLanguage { Language = x.Key.IsoCode6391().ToString().ToLowerInvariant(), Probability = x.Value })
                .ToList();
        }
    }
}
