/*
 * Persists a compact form of text comparison results, the type plus the two text lengths, through
 * an AuxiliaryCache with the .crc extension, keyed by a hash.
 */
using Torvonex.TextComparer;

namespace IndexCommons.Utils;

using IndexCommons.Models;
using System;
using System.Text;

public class CompareResultCache
{
    static AuxiliaryCache CompareResultCacheImplementation = new AuxiliaryCache(".crc");

    public static ShortCompareResult[] GetCompareResultFromCache(string hash)
    {
        byte[] data = CompareResultCacheImplementation.GetDataFromCache(hash);
        var text = System.Text.Encoding.UTF8.GetString(data);
        var parts = text.Split(";");
        // CreateShortCompareResult receives each ';'-separated piece, so it must parse what
        // ShortCompareResult's ToString writes during save; a missing entry throws from the cache
        // read.
        var res = parts.Select(x => ShortCompareResult.CreateShortCompareResult(x)).ToArray();
        return res;
    }
    
    public static void DeleteResultFromCache(string hash)
    {
        if(CompareResultCacheImplementation.FileExists(hash))
        {
            CompareResultCacheImplementation.DeleteCacheFile(hash);
        }
    }
    
    public static void SaveCompareResultToCache(string hash, List<ComparisonResult> result)
    {
        // A null Text1 or Text2 is stored as length 0; an empty list saves an empty file.
        var shortResult = result.Select(x => new ShortCompareResult()
        {
            Type = x.ComparisonType,
            Text1Length = x.Text1?.Length ?? 0,
            Text2Length = x.Text2?.Length ?? 0
        });
        var text = string.Join(";", shortResult);
        byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
        CompareResultCacheImplementation.SaveDataToCache(hash, data);
    }
}
