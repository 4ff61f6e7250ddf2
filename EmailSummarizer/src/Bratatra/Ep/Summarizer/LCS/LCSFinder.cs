using System;
using System.Text;

namespace Bratatra.Ep.Summarizer.LCS
{
    /// <summary>
    /// Longest common subsequence of two texts of space-separated tokens (EmailSignatureDetection
    /// spaces out one character per token), returned as the common tokens without separators.
    /// </summary>
    public static class LCSFinder
    {
        public static string GetLCS(string pFirst, string pSecond)
        {
            string[] a = pFirst.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] b = pSecond.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // lengths[i, j] is the LCS length of the suffixes a[i..] and b[j..].
            int[,] lengths = new int[a.Length + 1, b.Length + 1];
            for (int i = a.Length - 1; i >= 0; i--)
            {
                for (int j = b.Length - 1; j >= 0; j--)
                {
                    lengths[i, j] = a[i] == b[j] ? lengths[i + 1, j + 1] + 1 : Math.Max(lengths[i + 1, j], lengths[i, j + 1]);
                }
            }

            StringBuilder lcs = new StringBuilder();
            for (int i = 0, j = 0; i < a.Length && j < b.Length; )
            {
                if (a[i] == b[j])
                {
                    lcs.Append(a[i]);
                    i++;
                    j++;
                }
                else if (lengths[i + 1, j] >= lengths[i, j + 1])
                {
                    i++;
                }
                else
                {
                    j++;
                }
            }
            return lcs.ToString();
        }
    }
}
