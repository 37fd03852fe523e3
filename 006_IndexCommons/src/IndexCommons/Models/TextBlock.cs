/*
 * Splits marked-up text into ordered blocks tagged Normal or Result, using two marker strings that
 * delimit the parts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace IndexCommons.Models;

public class TextBlock
{
    #region properties

    public string Text { get; set; }

    public TextBlockType BlockType { get; set; }
   
    #endregion

    #region constructors

    public TextBlock(string text, TextBlockType type)
    {
        Text = text;
        BlockType = type;
    }
    #endregion

    /// <summary>
    /// Text before a preId marker becomes Normal and text before a postId marker becomes Result;
    /// the markers themselves and empty pieces are dropped. Text after the last marker takes the
    /// opposite type of that marker, so text without markers becomes a single Normal block. For
    /// example, "a[b]c" with "[" and "]" gives Normal "a", Result "b", Normal "c". Null or empty
    /// text yields an empty array.
    /// </summary>
    public static TextBlock[] SplitText(string text, string preId, string postId)
    {
        if (text != null)
        {
            var result = new List<TextBlock>();
            int currentPos = 0;
            var lastType = TextBlockType.Result;
            while (currentPos < text.Length)
            {
                int preIdPos = text.IndexOf(preId, currentPos);
                int postIdPos = text.IndexOf(postId, currentPos);
                if (preIdPos < 0 && postIdPos < 0)
                {
                    break;
                }
                else if ((preIdPos >= 0 && preIdPos < postIdPos) || postIdPos < 0)
                {
                    var subs = text.Substring(currentPos, preIdPos - currentPos);
                    currentPos = currentPos + subs.Length + preId.Length;
                    if (!string.IsNullOrEmpty(subs))
                        result.Add(new TextBlock(subs, TextBlockType.Normal));
                    lastType = TextBlockType.Normal;
                }
                else if ((postIdPos >= 0 && postIdPos < preIdPos) || preIdPos < 0)
                {
                    var subs = text.Substring(currentPos, postIdPos - currentPos);
                    currentPos = currentPos + subs.Length + postId.Length;
                    if (!string.IsNullOrEmpty(subs))
                        result.Add(new TextBlock(subs, TextBlockType.Result));
                    lastType = TextBlockType.Result;
                }
            }
            if (currentPos < text.Length)
            {
                var subs = text.Substring(currentPos);
                if (!string.IsNullOrEmpty(subs))
                    result.Add(new TextBlock(subs, lastType == TextBlockType.Result ? TextBlockType.Normal : TextBlockType.Result));
            }

            return result.ToArray();
        }
        else
        {
            return new TextBlock[0];
        }
    }

}
