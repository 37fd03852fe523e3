/*
 * Formats a cost as three bold runs: "USD ", the amount to two decimals, and the last two of four
 * decimals in dark gray; the other overload first prices a token count per million tokens, e.g.
 * 12,000 tokens at 3.0 give 0.036.
 */
using ChatCmd;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Fenvalio.Helper;
internal class EstimateCosts
{
    public static Run[] CreateCostInlines(ModelInformation model, int numtokens)
    {
        double apieuros = model.PromptCost1MTokens * numtokens / 1_000_000;
        return CreateCostInlines(apieuros);
    }


    public static Run[] CreateCostInlines(double costs)
    {
        // Invariant culture guarantees a '.' separator, so 0.01234 becomes "0.0123" and splits
        // into "0.01" and "23".
        var costtext = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", costs);
        var idx = costtext.IndexOf('.');
        var part1 = costtext;
        var part2 = "";
        if (idx >= 0 && (idx + 3) < costtext.Length)
        {
            part1 = costtext.Substring(0, idx + 3);
            part2 = costtext.Substring(idx + 3);
        }
        var r1 = new Run("USD ") { FontWeight = FontWeights.Bold };
        var r2 = new Run(part1) { FontWeight = FontWeights.Bold };
        var r3 = new Run(part2) { Foreground = new SolidColorBrush(Colors.DarkGray), FontWeight = FontWeights.Bold };
        return new Run[] { r1, r2, r3 };
    }
}
