/*
 * Decides whether a barcode string has a specific digit layout: it records every position where
 * '0' is directly followed by '1', then accepts the string if any such position has '2' and '1'
 * exactly 16 and 17 characters later.
 */
using System.Collections.Generic;

public static class BarcodeParser
{
    public static bool IsDataMatrixCode(string barcode)
    {
        // 0104680123123124215681661917151231029634
        if (barcode.Length >= 18)
        {
            var symbols = barcode.ToCharArray();
            var gtinIndexes = new List<int>();
            // Overlapping pairs are all kept, and the bound check keeps i + 1 in range.
            for (var i = 0; i < symbols.Length; i++)
            {
                if (symbols.Length > i + 1)
                {
                    if (int.TryParse(symbols[i].ToString(), out var firstDigit)
                        && firstDigit == 0
                        && int.TryParse(symbols[i + 1].ToString(), out var secondDigit)
                        && secondDigit == 1)
                    {
                        gtinIndexes.Add(i);
                    }
                }
            }

            for (var i = 0; i < gtinIndexes.Count; i++)
            {
                var index = gtinIndexes[i];
                if (symbols.Length > index + 17)
                {
                    // Tracing the sample above: index 0 holds "01", and offsets 16 and 17 hold
                    // '2','1', so it returns true.
                    if (symbols[index + 16] == '2' && symbols[index + 17] == '1')
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
